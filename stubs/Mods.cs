// Stand-ins for the vehicle framework mod (namespace Vehicles) and the vehicle-raid mod (namespace
// YttakinVehicleRaid), which can't be had here: only the members that the mod calls.
using Verse;

namespace Vehicles
{
    public class VehiclePawn : Pawn
    {
    }
}

namespace YttakinVehicleRaid
{
    using Vehicles;

    public class RaidStrategyWorker_VehicleRaid
    {
        /// <summary>Makes a vehicle of the def with an empty inventory and spawns it on the map at the cell.</summary>
        public VehiclePawn SpawnearVehiculo(ThingDef def, Map map, IntVec3 cell)
        {
            var vehicle = new VehiclePawn { def = def };
            GenPlace.TryPlaceThing(vehicle, cell, map, ThingPlaceMode.Near);
            return vehicle;
        }
    }

    public class IncidentWorker_VehicleRaidConfigurable
    {
        /// <summary>Makes a vehicle of the def with an empty inventory and spawns it on the map at the cell.</summary>
        public VehiclePawn SpawnearVehiculo(ThingDef def, Map map, IntVec3 cell)
        {
            var vehicle = new VehiclePawn { def = def };
            GenPlace.TryPlaceThing(vehicle, cell, map, ThingPlaceMode.Near);
            return vehicle;
        }
    }
}
