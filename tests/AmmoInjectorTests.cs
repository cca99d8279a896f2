/*
 * Sets the ammo table up once for the process: the mod ids go active, the ammo defs are loaded
 * with chosen stack limits, and only then does AmmoInjector's startup constructor run. Each test
 * spawns a vehicle through one of the two raid spawners on a new Map and reads what it carries.
 * The tests check the Harmony postfix on both spawners, one ammo type per pool with its total in
 * range, empty inventories for an unknown def or without Combat Extended, and where refused stacks
 * end up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vehicles;
using Verse;
using Xunit;
using YttakinVehicleRaid;

namespace VVERaid.Tests;

// The table and the patches are fixed for the process, so every test that shares them stays in this
// one class, whose tests xunit runs one at a time.
public class AmmoInjectorTests
{
    private const string CombatExtended = "CETeam.CombatExtended";
    private static readonly string[] Shells75mm = { "Ammo_75x350mmR_HE", "Ammo_75x350mmR_AP", "Ammo_75x350mmR_APCR" };
    private static readonly string[] Springfield = { "Ammo_3006Springfield_FMJ", "Ammo_3006Springfield_AP", "Ammo_3006Springfield_HP",
        "Ammo_3006Springfield_Sabot", "Ammo_3006Springfield_Incendiary", "Ammo_3006Springfield_HE" };
    private static readonly string[] Nato762 = { "Ammo_762x51mmNATO_FMJ", "Ammo_762x51mmNATO_AP", "Ammo_762x51mmNATO_HP",
        "Ammo_762x51mmNATO_Sabot", "Ammo_762x51mmNATO_Incendiary", "Ammo_762x51mmNATO_HE" };

    // As the game does: the defs are loaded and the mods set before the startup constructor runs.
    // The flamethrower ammo is left unloaded.
    static AmmoInjectorTests()
    {
        // A class constructor runs at most once per process, so the mods and defs must be in place
        // before it runs here, or its state would be fixed without them.
        ModsConfig.ActiveModIds.UnionWith(new[] { CombatExtended, "tgbm.vve.secondary.weapons" });
        foreach (string name in Shells75mm)
            DefDatabase<ThingDef>.Add(new ThingDef { defName = name, stackLimit = 10 });
        foreach (string name in Springfield)
            DefDatabase<ThingDef>.Add(new ThingDef { defName = name, stackLimit = 500 });
        foreach (string name in Nato762)
            DefDatabase<ThingDef>.Add(new ThingDef { defName = name, stackLimit = 0 });
        RuntimeHelpers.RunClassConstructor(typeof(AmmoInjector).TypeHandle);
    }

    private static VehiclePawn Spawn(string spawner, string vehicleDefName)
    {
        var def = new ThingDef { defName = vehicleDefName };
        var cell = new IntVec3(5, 0, 5);
        // Each spawn gets its own Map, so vehicles from different tests never share cells.
        return spawner == nameof(RaidStrategyWorker_VehicleRaid)
            ? new RaidStrategyWorker_VehicleRaid().SpawnearVehiculo(def, new Map(), cell)
            : new IncidentWorker_VehicleRaidConfigurable().SpawnearVehiculo(def, new Map(), cell);
    }

    private static VehiclePawn SpawnBulldogWithoutCombatExtended()
    {
        // Restored in finally, so a failing spawn can't leave Combat Extended off for the tests
        // that follow.
        ModsConfig.ActiveModIds.Remove(CombatExtended);
        try
        {
            return Spawn(nameof(RaidStrategyWorker_VehicleRaid), "VVE_Bulldog");
        }
        finally
        {
            ModsConfig.ActiveModIds.Add(CombatExtended);
        }
    }

    /// <summary>Checks that exactly one of the types arrived, with a total count in the range.</summary>
    private static void AssertOneType(IEnumerable<Thing> stacks, string[] types, int min, int max)
    {
        // For example, Springfield stacks of AP x500 and AP x300 give one distinct def and a total
        // of 800, which passes for 600 to 2000.
        var ofPool = stacks.Where(t => types.Contains(t.def.defName)).ToList();
        Assert.Single(ofPool.Select(t => t.def).Distinct());
        Assert.InRange(ofPool.Sum(t => t.stackCount), min, max);
    }

    [Fact]
    public void StartupPatchesBothSpawnersWithThePostfix()
    {
        foreach (var type in new[] { typeof(RaidStrategyWorker_VehicleRaid), typeof(IncidentWorker_VehicleRaidConfigurable) })
        {
            // Assert.Single requires exactly one postfix on each spawner.
            var patches = Harmony.GetPatchInfo(AccessTools.Method(type, "SpawnearVehiculo"));
            Assert.Equal(nameof(AmmoInjector.PostfixVehicleSpawner), Assert.Single(patches.Postfixes).PatchMethod.Name);
        }
    }

    [Theory]
    [InlineData(nameof(RaidStrategyWorker_VehicleRaid))]
    [InlineData(nameof(IncidentWorker_VehicleRaidConfigurable))]
    public void SpawnedVehicleGetsOneTypePerPoolSplitByStackLimit(string spawner)
    {
        var inventory = Spawn(spawner, "VVE_Bulldog").inventory.innerContainer;

        AssertOneType(inventory, Shells75mm, 10, 25);
        AssertOneType(inventory, Springfield, 600, 2000);
        // Checks that no stack exceeds its def's limit: 10 for the shells, 500 for Springfield.
        Assert.All(inventory, t => Assert.InRange(t.stackCount, 1, t.def.stackLimit));
        // Nothing may arrive beyond the two pools.
        Assert.Equal(inventory.Count, inventory.Count(t => Shells75mm.Contains(t.def.defName) || Springfield.Contains(t.def.defName)));
    }

    [Fact]
    public void NoAmmoWithoutCombatExtendedOrForADefTheTableLacks()
    {
        // The inventory of a def absent from the table stays empty.
        Assert.Empty(Spawn(nameof(RaidStrategyWorker_VehicleRaid), "VVE_Unknown").inventory.innerContainer);
        Assert.Empty(SpawnBulldogWithoutCombatExtended().inventory.innerContainer);
    }

    [Fact]
    public void UnloadedAmmoIsSkippedAndAStackLimitOfZeroGivesOneStack()
    {
        // The Bunsen's flamethrower ammo is not loaded; its 7.62mm pool, with stack limit 0, still arrives.
        var stack = Assert.Single(Spawn(nameof(IncidentWorker_VehicleRaidConfigurable), "VVE_Bunsen").inventory.innerContainer);

        Assert.Contains(stack.def.defName, Nato762);
        Assert.InRange(stack.stackCount, 300, 1000);
    }

    [Fact]
    public void RefusedStacksLieOnTheMapBesideTheVehicle()
    {
        var vehicle = SpawnBulldogWithoutCombatExtended();
        // The vehicle was spawned without Combat Extended, so its inventory starts empty;
        // maxStacks of 1 makes TryAdd refuse every stack after the first.
        vehicle.inventory.innerContainer.maxStacks = 1;

        AmmoInjector.PostfixVehicleSpawner(vehicle);

        var onMap = vehicle.Map.things.Where(t => t != vehicle).ToList();
        Assert.Single(vehicle.inventory.innerContainer);
        Assert.NotEmpty(onMap);
        // Each refused stack must be spawned within one cell of the vehicle in x and z, but never
        // on the vehicle's own cell.
        Assert.All(onMap, t => Assert.True(t.Spawned && t.Position != vehicle.Position
            && System.Math.Abs(t.Position.x - vehicle.Position.x) <= 1 && System.Math.Abs(t.Position.z - vehicle.Position.z) <= 1));
        // Stacks inside and outside are counted together, so the pool totals hold wherever the
        // stacks went.
        var all = onMap.Concat(vehicle.inventory.innerContainer).ToList();
        AssertOneType(all, Shells75mm, 10, 25);
        AssertOneType(all, Springfield, 600, 2000);
    }
}
