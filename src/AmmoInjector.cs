/*
 * Stocks each newly spawned raid vehicle with ammunition. At startup the static constructor builds
 * a table from vehicle def name to a list of pools, one pool per weapon. It then attaches
 * PostfixVehicleSpawner as a Harmony postfix to two spawning methods. Each time one of them
 * returns a vehicle, the postfix draws one ammo type and a count from every pool for that vehicle.
 * AddAmmo then splits that count into stacks and puts them in the vehicle's inventory, or beside
 * it on the map.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;
using Vehicles;
using YttakinVehicleRaid;

namespace VVERaid;

[StaticConstructorOnStartup]
public static class AmmoInjector
{
    /// <summary>
    /// One candidate ammunition def for a weapon, with an inclusive range of how many rounds to
    /// give.
    /// </summary>
    private readonly struct AmmoStack
    {
        public string DefName { get; }
        public int MinCount { get; }
        public int MaxCount { get; }

        public AmmoStack(string defName, int minCount, int maxCount)
        {
            DefName = defName;
            MinCount = minCount;
            MaxCount = maxCount;
        }
    }

    /// <summary>
    /// Each inner list is one weapon's pool of alternative ammo types, and only one entry per pool
    /// is given. Vehicle defs that are absent from the table get no ammunition.
    /// </summary>
    private static readonly Dictionary<string, List<List<AmmoStack>>> VehicleAmmoByDef;

    /// <summary>
    /// Builds a new list on every call, so vehicles that use this pool never share a list instance.
    /// </summary>
    private static List<AmmoStack> GetNato762Pool(int min, int max)
    {
        return new List<AmmoStack>
        {
            new AmmoStack("Ammo_762x51mmNATO_FMJ", min, max),
            new AmmoStack("Ammo_762x51mmNATO_AP", min, max),
            new AmmoStack("Ammo_762x51mmNATO_HP", min, max),
            new AmmoStack("Ammo_762x51mmNATO_Sabot", min, max),
            new AmmoStack("Ammo_762x51mmNATO_Incendiary", min, max),
            new AmmoStack("Ammo_762x51mmNATO_HE", min, max)
        };
    }

    private static List<AmmoStack> GetSpringfield3006Pool(int min, int max)
    {
        return new List<AmmoStack>
        {
            new AmmoStack("Ammo_3006Springfield_FMJ", min, max),
            new AmmoStack("Ammo_3006Springfield_AP", min, max),
            new AmmoStack("Ammo_3006Springfield_HP", min, max),
            new AmmoStack("Ammo_3006Springfield_Sabot", min, max),
            new AmmoStack("Ammo_3006Springfield_Incendiary", min, max),
            new AmmoStack("Ammo_3006Springfield_HE", min, max)
        };
    }

    /// <summary>
    /// Runs once at startup because of StaticConstructorOnStartup. Both the table and the patches
    /// are fixed for the rest of the session.
    /// </summary>
    static AmmoInjector()
    {
        VehicleAmmoByDef = new Dictionary<string, List<List<AmmoStack>>>();

        // Read only here, so turning the secondary-weapons mod on or off takes effect only after a
        // restart.
        bool vveSecondaryWeaponsActive = ModsConfig.IsActive("tgbm.vve.secondary.weapons");

        var bulldogPools = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_75x350mmR_HE", 10, 25),
                new AmmoStack("Ammo_75x350mmR_AP", 10, 25),
                new AmmoStack("Ammo_75x350mmR_APCR", 10, 25)
            }
        };
        // With the mod active, a Bulldog has two pools: one 75mm type with 10–25 rounds, plus one
        // Springfield type with 600–2000 rounds.
        if (vveSecondaryWeaponsActive)
            bulldogPools.Add(GetSpringfield3006Pool(600, 2000));
        VehicleAmmoByDef["VVE_Bulldog"] = bulldogPools;

        VehicleAmmoByDef["VVE_Highwayman"] = new List<List<AmmoStack>>
        {
            GetNato762Pool(300, 1000)
        };

        var bunsenPools = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_Flamethrower_Prometheum", 400, 1000),
                new AmmoStack("Ammo_Flamethrower_Jelly", 400, 1000)
            }
        };
        if (vveSecondaryWeaponsActive)
            bunsenPools.Add(GetNato762Pool(300, 1000));
        VehicleAmmoByDef["VVE_Bunsen"] = bunsenPools;

        var roadkillPools = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_57x307mmR_AP", 10, 35),
                new AmmoStack("Ammo_57x307mmR_HE", 10, 35)
            }
        };
        if (vveSecondaryWeaponsActive)
            roadkillPools.Add(GetNato762Pool(300, 1000));
        VehicleAmmoByDef["VVE_Roadkill"] = roadkillPools;

        VehicleAmmoByDef["VVE_Tango"] = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_20x102mmNATO_AP", 200, 500),
                new AmmoStack("Ammo_20x102mmNATO_Incendiary", 200, 500),
                new AmmoStack("Ammo_20x102mmNATO_HE", 200, 500),
                new AmmoStack("Ammo_20x102mmNATO_Sabot", 200, 500)
            }
        };

        var badgerPools = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_25x137mmNATO_AP", 200, 400),
                new AmmoStack("Ammo_25x137mmNATO_Incendiary", 200, 400),
                new AmmoStack("Ammo_25x137mmNATO_HE", 200, 400),
                new AmmoStack("Ammo_25x137mmNATO_Sabot", 200, 400)
            }
        };
        if (vveSecondaryWeaponsActive)
            badgerPools.Add(GetNato762Pool(300, 1000));
        VehicleAmmoByDef["VVE_Badger"] = badgerPools;

        var marshalPools = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_105x617mmRCannonShell_HE", 5, 10),
                new AmmoStack("Ammo_105x617mmRCannonShell_HEAT", 5, 10)
            }
        };
        if (vveSecondaryWeaponsActive)
            marshalPools.Add(GetNato762Pool(600, 2000));
        VehicleAmmoByDef["VVE_Marshal"] = marshalPools;

        VehicleAmmoByDef["VVE_Paladin"] = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                new AmmoStack("Ammo_40x53mmGrenade_HE", 200, 600),
                new AmmoStack("Ammo_40x53mmGrenade_HEDP", 200, 600)
            }
        };

        VehicleAmmoByDef["VVE_Udar"] = new List<List<AmmoStack>>
        {
            new List<AmmoStack>
            {
                // Min and max are equal, so the Udar always gets exactly 5 shells of whichever
                // type is picked.
                new AmmoStack("Ammo_155mmHowitzerShell_HE", 5, 5),
                new AmmoStack("Ammo_155mmHowitzerShell_Incendiary", 5, 5)
            }
        };

        Harmony harmony = new Harmony("com.vveraid.ammoinjector");

        var raidStrategyMethod = AccessTools.Method(typeof(RaidStrategyWorker_VehicleRaid), "SpawnearVehiculo");
        // A method that cannot be found is skipped without error, and vehicles spawned through
        // that path get no ammo.
        if (raidStrategyMethod != null)
        {
            harmony.Patch(raidStrategyMethod,
                postfix: new HarmonyMethod(typeof(AmmoInjector), nameof(PostfixVehicleSpawner)));
        }

        var incidentWorkerMethod = AccessTools.Method(typeof(IncidentWorker_VehicleRaidConfigurable), "SpawnearVehiculo");
        if (incidentWorkerMethod != null)
        {
            harmony.Patch(incidentWorkerMethod,
                postfix: new HarmonyMethod(typeof(AmmoInjector), nameof(PostfixVehicleSpawner)));
        }
    }

    /// <summary>
    /// Harmony fills __result with the patched method's return value, which is the spawned vehicle.
    /// The method must stay public static, and the parameter name must stay exactly __result.
    /// </summary>
    public static void PostfixVehicleSpawner(VehiclePawn __result)
    {
        if (__result == null || __result.inventory == null || __result.inventory.innerContainer == null)
            return;

        // Checked on every spawn instead of at startup. Without Combat Extended the vehicle keeps
        // its default inventory.
        if (!ModsConfig.IsActive("CETeam.CombatExtended"))
            return;

        if (VehicleAmmoByDef.TryGetValue(__result.def.defName, out var ammoPools))
        {
            foreach (var pool in ammoPools)
            {
                if (pool.Count > 0)
                {
                    // Picks one ammo type uniformly at random, so a weapon gets a single type per
                    // spawn, never a mix.
                    AmmoStack chosenStack = pool.RandomElement();
                    // Both bounds are inclusive. For example, the range 200 to 500 can return
                    // either 200 or 500.
                    int finalCount = Rand.RangeInclusive(chosenStack.MinCount, chosenStack.MaxCount);

                    // Every range in the table starts above zero, so this guard only matters if a
                    // zero range is added.
                    if (finalCount > 0)
                    {
                        AddAmmo(__result, chosenStack.DefName, finalCount);
                    }
                }
            }
        }
    }

    private static void AddAmmo(VehiclePawn vehicle, string defName, int count)
    {
        // Returns null instead of logging an error when the def is not loaded. In that case the
        // ammo type is skipped.
        ThingDef def = DefDatabase<ThingDef>.GetNamedSilentFail(defName);
        if (def == null)
            return;

        int remaining = count;
        while (remaining > 0)
        {
            // A non-positive stack limit is treated as unlimited, so all remaining rounds go into
            // one stack.
            int stackLimit = def.stackLimit > 0 ? def.stackLimit : remaining;
            // With a stack limit of 500 and a count of 1200, the loop makes stacks of 500, 500 and
            // 200.
            int amount = Math.Min(remaining, stackLimit);

            Thing thing = ThingMaker.MakeThing(def);
            thing.stackCount = amount;

            // If the inventory refuses the stack, it is dropped near the vehicle. This only
            // happens when the vehicle is already on a map.
            if (!vehicle.inventory.innerContainer.TryAdd(thing))
            {
                if (vehicle.Spawned)
                {
                    GenPlace.TryPlaceThing(thing, vehicle.Position, vehicle.Map, ThingPlaceMode.Near);
                }
            }

            // Amount is at least 1 on every pass, so the loop always ends, whether or not the
            // stack was stored or placed.
            remaining -= amount;
        }
    }
}
