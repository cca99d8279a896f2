// Stand-in for the game (namespaces Verse and RimWorld), which can't be had here: only the members
// that the mod calls, plus what a host (the tests, the example) needs to fill and read them.
using System;
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public static class ModsConfig
    {
        /// <summary>The package ids of the active mods; the host sets them.</summary>
        public static readonly HashSet<string> ActiveModIds = new HashSet<string>();

        public static bool IsActive(string packageId) => ActiveModIds.Contains(packageId);
    }

    public static class Rand
    {
        public static int RangeInclusive(int min, int max) => Random.Shared.Next(min, max + 1);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IList<T> list) => list[Random.Shared.Next(list.Count)];
    }

    public class Def
    {
        public string defName;
    }

    public class ThingDef : Def
    {
        public int stackLimit;
    }

    /// <summary>The loaded defs of one type, by name; the host fills it.</summary>
    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> DefsByName = new Dictionary<string, T>();

        public static void Add(T def) => DefsByName[def.defName] = def;

        public static T GetNamedSilentFail(string defName) => DefsByName.GetValueOrDefault(defName);
    }

    public record struct IntVec3(int x, int y, int z);

    public class Thing
    {
        public ThingDef def;
        public int stackCount;
        public IntVec3 Position;
        public Map Map;

        public bool Spawned => Map != null;
    }

    public class Pawn : Thing
    {
        public Pawn_InventoryTracker inventory = new Pawn_InventoryTracker();
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def) => new Thing { def = def, stackCount = 1 };
    }

    /// <summary>Holds things as separate stacks, at most maxStacks of them.</summary>
    public class ThingOwner : List<Thing>
    {
        public int maxStacks = int.MaxValue;

        public bool TryAdd(Thing thing)
        {
            if (Count >= maxStacks)
                return false;
            Add(thing);
            return true;
        }
    }

    /// <summary>Holds the things placed on it.</summary>
    public class Map
    {
        public readonly List<Thing> things = new List<Thing>();
    }

    public enum ThingPlaceMode
    {
        Near
    }

    public static class GenPlace
    {
        /// <summary>Puts the thing on the free cell nearest to center, searching square rings outward.</summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            for (int radius = 0; ; radius++)
                for (int dx = -radius; dx <= radius; dx++)
                    for (int dz = -radius; dz <= radius; dz++)
                    {
                        var cell = new IntVec3(center.x + dx, center.y, center.z + dz);
                        if (!map.things.Exists(t => t.Position == cell))
                        {
                            thing.Position = cell;
                            thing.Map = map;
                            map.things.Add(thing);
                            return true;
                        }
                    }
        }
    }
}

namespace RimWorld
{
    public class Pawn_InventoryTracker
    {
        public Verse.ThingOwner innerContainer = new Verse.ThingOwner();
    }
}
