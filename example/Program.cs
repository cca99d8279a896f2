// Does the game's part for the mod, with the stand-ins from stubs/, and no more:
//   dotnet run --project example -- DEFS.xml MOD_ID,MOD_ID VEHICLE_DEF...
// loads the ammo ThingDefs, sets the active mods, runs the startup constructors, then spawns each
// vehicle def through both raid spawners and prints what each vehicle carries.
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Vehicles;
using Verse;
using VVERaid;
using YttakinVehicleRaid;

foreach (var element in XDocument.Load(args[0]).Root.Elements("ThingDef"))
    DefDatabase<ThingDef>.Add(new ThingDef { defName = (string)element.Element("defName"), stackLimit = (int)element.Element("stackLimit") });
ModsConfig.ActiveModIds.UnionWith(args[1].Split(','));
foreach (var type in typeof(AmmoInjector).Assembly.GetTypes())
    if (type.IsDefined(typeof(StaticConstructorOnStartupAttribute), false))
        RuntimeHelpers.RunClassConstructor(type.TypeHandle);

foreach (string vehicleDefName in args[2..])
{
    var def = new ThingDef { defName = vehicleDefName };
    var map = new Map();
    Print(nameof(RaidStrategyWorker_VehicleRaid), new RaidStrategyWorker_VehicleRaid().SpawnearVehiculo(def, map, new IntVec3(5, 0, 5)));
    Print(nameof(IncidentWorker_VehicleRaidConfigurable), new IncidentWorker_VehicleRaidConfigurable().SpawnearVehiculo(def, map, new IntVec3(10, 0, 5)));
    foreach (var thing in map.things)
        if (thing is not VehiclePawn)
            Console.WriteLine($"  on the map at {thing.Position}: {thing.def.defName} x{thing.stackCount}");
}

static void Print(string spawner, VehiclePawn vehicle)
{
    Console.WriteLine($"{spawner} spawned {vehicle.def.defName}");
    foreach (var stack in vehicle.inventory.innerContainer)
        Console.WriteLine($"  inventory: {stack.def.defName} x{stack.stackCount}");
}
