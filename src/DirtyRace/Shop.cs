/*
 * Keeps an in-memory shop catalog that is filled lazily. ParseBrand adds the localized product
 * entries once, then for each brand adds one item per prefab path in that brand's folder, and
 * re-sorts the shared list by product ID. GetItem triggers that loading from the first letter of a
 * product ID. Search, GetItemsByBrand, GetItemsByCategory and GetTypesByBrand only scan items
 * already loaded, so a brand must be parsed before they can return its parts. GetItemsByBrand can
 * also pull in other brands' parts named in a brand's blueprint text asset.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Shop
	{
		/// <summary>
		/// Groups component types for browsing. categoryTypes gives member types for every value
		/// except Wheel and None. None is what GetCategoryForType returns when a type belongs to no
		/// listed group.
		/// </summary>
		public enum Category
		{
			Cooling,
			MotorElectric,
			Interior,
			Engine,
			Brake,
			Filter,
			Suspension,
			Drive,
			Swaybar,
			Battery,
			Gear,
			Exhaust,
			Supercharger,
			Steering,
			Wing,
			Carburetor,
			Electric,
			Rim,
			Tire,
			Wheel,
			None
		};

		/// <summary>
		/// Sort key handed to ShopItemComparer by the listing methods. ParseBrand always restores
		/// PRODUCTID order, while GetItemsByBrand always sorts its result by CATEGORY whatever the
		/// caller wants.
		/// </summary>
		public enum OrderBy
		{
			CATEGORY,
			TYPE,
			PRODUCTID
		}

		/// <summary>
		/// Lookup table read by GetCategoryForType. Each component type appears in only one list,
		/// so every type maps to a single category. If a type were added to two lists, the one
		/// whose Category value is declared first would win, because the lookup walks the enum in
		/// declaration order, not this dictionary's order. Wheel has no entry, so no type ever maps
		/// to it.
		/// </summary>
		public static Dictionary<Category, VComponent[]> categoryTypes = new Dictionary<Category, VComponent[]>
		{
			{ Category.Cooling, new VComponent[] { VComponent.Thermostat, VComponent.Fan, VComponent.Radiator, VComponent.WaterPump } },
			{ Category.Electric, new VComponent[] { VComponent.HeadLight, VComponent.TailLight, VComponent.Horn, VComponent.Fusebox } },
			{ Category.MotorElectric, new VComponent[] { VComponent.Ignition, VComponent.Sparks, VComponent.Starter, VComponent.Generator, VComponent.DriveBelt } },
			{ Category.Interior, new VComponent[] { VComponent.Dashboard, VComponent.Speedometer, VComponent.RpmGauge, VComponent.WaterTempGauge, VComponent.OilTempGauge, VComponent.BatteryChargeGauge, VComponent.BatteryLevelGauge, VComponent.FuelLevelGauge, VComponent.ClockGauge } },
			{ Category.Engine, new VComponent[] { VComponent.Motor } },
			{ Category.Brake, new VComponent[] { VComponent.Brake } },
			{ Category.Filter, new VComponent[] { VComponent.AirFilter, VComponent.OilFilter } },
			{ Category.Suspension, new VComponent[] { VComponent.Suspension, VComponent.SwayBar } },
			{ Category.Drive, new VComponent[] { VComponent.Hub, VComponent.DriveShaft, VComponent.HalfAxle } },
			{ Category.Swaybar, new VComponent[] { VComponent.AntiRollBar } },
			{ Category.Battery, new VComponent[] { VComponent.Battery } },
			{ Category.Gear, new VComponent[] { VComponent.GearBox, VComponent.Clutch, VComponent.DifferentialBox } },
			{ Category.Exhaust, new VComponent[] { VComponent.ExhaustManifold, VComponent.ExhaustMidpipe, VComponent.Muffler } },
			{ Category.Supercharger, new VComponent[] { VComponent.Supercharger } },
			{ Category.Steering, new VComponent[] { VComponent.Steering, VComponent.SteeringWheel } },
			{ Category.Wing, new VComponent[] { VComponent.Wing, VComponent.Cover } },
			{ Category.Carburetor, new VComponent[] { VComponent.Carburetor } },
			{ Category.Rim, new VComponent[] { VComponent.Rim } },
			{ Category.Tire, new VComponent[] { VComponent.Tire } },
		};

		/// <summary>
		/// Resource paths of every part prefab, each a folder name, a slash and a part name.
		/// ParseBrand takes the entries whose folder equals the brand's ToString() and makes one
		/// non-localized ShopItem from each. A part therefore enters the catalog only if its path
		/// is listed here under that exact folder spelling. The order of entries does not matter,
		/// because the items list is re-sorted by product ID after each brand is loaded.
		/// </summary>
		public static string[] prefabs = new string[]
		{
			"None/AirFilter", "None/Antiroll12F", "None/Antiroll12R", "None/Antiroll15F", "None/Antiroll15R", "None/Antiroll25F", "None/Antiroll25R",
			"None/Antiroll32F", "None/Antiroll32R", "None/Antiroll40F", "None/Antiroll40R", "None/Antiroll53F", "None/Antiroll53R", "None/Antiroll55F",
			"None/Antiroll55R", "None/Antiroll18F", "None/Antiroll18R", "None/Antiroll20F", "None/Antiroll20R", "None/Antiroll22F", "None/Antiroll22R",
			"None/Antiroll28F", "None/Antiroll28R", "None/Antiroll30F", "None/Antiroll30R", "None/Antiroll35F", "None/Antiroll35R", "None/Antiroll38F",
			"None/Antiroll38R", "None/Antiroll42F", "None/Antiroll42R", "None/Antiroll45F", "None/Antiroll45R", "None/Antiroll48F", "None/Antiroll48R",
			"None/Antiroll60F", "None/Antiroll60R", "None/Antiroll65F", "None/Antiroll65R", "None/AntirollF", "None/AntirollR", "None/Battery",
			"None/Battery_66", "None/Battery_75", "None/Battery_Sport", "None/Battery_66_Sport", "None/Battery_75_Sport", "None/Battery_Racing",
			"None/Battery_66_Racing", "None/Battery_75_Racing", "None/BrakeF", "None/BrakeR", "None/Clutch", "None/DriveBeltL4", "None/DriveBeltL6",
			"None/DriveBeltV6", "None/DriveBeltV8", "None/Fan", "None/Fusebox", "None/HalfAxle", "None/Horn", "None/OilFilter", "None/Swaybar",
			"None/Thermostat", "None/WaterPump",
			"Walea/AirFilter", "Walea/AntirollF", "Walea/AntirollR", "Walea/BrakeF", "Walea/BrakeF_SE", "Walea/BrakeF_SR", "Walea/BrakeR",
			"Walea/BrakeR_SE", "Walea/BrakeR_SR", "Walea/CarburetorL", "Walea/CarburetorV", "Walea/DBoxR2", "Walea/DBoxR2S", "Walea/DBoxR2W",
			"Walea/DBoxR2_LS", "Walea/DBoxR2_LW", "Walea/DBoxR4W", "Walea/Dashboard", "Walea/Clock_Gauge", "Walea/SmallClock_Gauge", "Walea/DriveBelt",
			"Walea/DriveBeltV6", "Walea/DriveShaft", "Walea/Engine_SL4", "Walea/Engine_SV6", "Walea/ExhaustManifold_L4", "Walea/ExhaustManifold_V6",
			"Walea/ExhaustMidpipe_L_rear", "Walea/ExhaustMidpipe_V_single_rear", "Walea/ExhaustMidpipe_V_twin_rear", "Walea/ExhaustMidpipe_L_skirt",
			"Walea/ExhaustMidpipe_V_single_skirt", "Walea/ExhaustMidpipe_V_twin_skirt", "Walea/Muffler_rear", "Walea/Muffler_SE_rear",
			"Walea/Muffler_skirt", "Walea/Fan", "Walea/FuelLevel_Gauge", "Walea/GearBox_D4", "Walea/GearBox_D4R", "Walea/GearBox_D4S",
			"Walea/Generator", "Walea/HalfAxle", "Walea/HeadLightL", "Walea/HeadLightR", "Walea/HubF", "Walea/HubR", "Walea/IgnitionL4",
			"Walea/IgnitionL4_Sport", "Walea/IgnitionV6", "Walea/IgnitionV6_Sport", "Walea/OilFilter", "Walea/RPM_Gauge", "Walea/RPM_Gauge_SE",
			"Walea/Radiator", "Walea/Radiator_SE", "Walea/Sparks", "Walea/Sparks_Sport", "Walea/Speedometer_Gauge", "Walea/Speedometer_Gauge_SE",
			"Walea/Starter", "Walea/Steering", "Walea/SteeringWheel", "Walea/SteeringSE", "Walea/SuspensionF", "Walea/SuspensionR",
			"Walea/SuspensionSE_F", "Walea/SuspensionSE_R", "Walea/SuspensionShort_F", "Walea/SuspensionShort_R", "Walea/SuspensionLong_F",
			"Walea/SuspensionLong_R", "Walea/Swaybar", "Walea/TailLightL", "Walea/TailLightR", "Walea/WaterTemp_Gauge", "Walea/Wing", "Walea/Wing_GT",
			"Buthanbang/AirFilter", "Buthanbang/AntirollF", "Buthanbang/AntirollR", "Buthanbang/BatteryCharge_Gauge", "Buthanbang/BatteryLevel_Gauge",
			"Buthanbang/BrakeF", "Buthanbang/BrakeF_SE", "Buthanbang/BrakeF_SR", "Buthanbang/BrakeR", "Buthanbang/BrakeR_SE", "Buthanbang/BrakeR_SR",
			"Buthanbang/Carburetor", "Buthanbang/Carburetor_SE", "Buthanbang/Clock_Gauge", "Buthanbang/SmallClock_Gauge", "Buthanbang/DBoxR2",
			"Buthanbang/DBoxR2_L", "Buthanbang/DBoxR2_SE", "Buthanbang/Dashboard", "Buthanbang/DriveBelt", "Buthanbang/DriveShaft",
			"Buthanbang/Engine_GTOV8", "Buthanbang/Engine_GV8", "Buthanbang/ExhaustManifold_V8", "Buthanbang/ExhaustMidpipe_L_skirt",
			"Buthanbang/ExhaustMidpipe_V_single_skirt", "Buthanbang/ExhaustMidpipe_V_twin_skirt", "Buthanbang/ExhaustMidpipe_L_rear",
			"Buthanbang/ExhaustMidpipe_V_single_rear", "Buthanbang/ExhaustMidpipe_V_twin_rear", "Buthanbang/Muffler_skirt", "Buthanbang/Muffler_SE_skirt",
			"Buthanbang/Muffler_rear", "Buthanbang/Fan", "Buthanbang/FuelLevel_Gauge", "Buthanbang/GearBox_D4", "Buthanbang/GearBox_D5",
			"Buthanbang/Generator", "Buthanbang/HalfAxle", "Buthanbang/HeadLightL", "Buthanbang/HeadLightR", "Buthanbang/HubF", "Buthanbang/HubR",
			"Buthanbang/Ignition", "Buthanbang/Ignition_Sport", "Buthanbang/OilFilter", "Buthanbang/RPM_Gauge", "Buthanbang/Radiator",
			"Buthanbang/Sparks", "Buthanbang/Sparks_Sport", "Buthanbang/Speedometer_Gauge", "Buthanbang/Starter", "Buthanbang/Steering",
			"Buthanbang/SteeringWheel", "Buthanbang/SuspensionF", "Buthanbang/SuspensionR", "Buthanbang/SuspensionSE_F", "Buthanbang/SuspensionSE_R",
			"Buthanbang/SuspensionShort_F", "Buthanbang/SuspensionShort_R", "Buthanbang/SuspensionLong_F", "Buthanbang/SuspensionLong_R",
			"Buthanbang/Swaybar", "Buthanbang/TailLightL", "Buthanbang/TailLightR", "Buthanbang/WaterTemp_Gauge", "Buthanbang/Wing",
			"Buthanbang/Wing_Firebird", "Buthanbang/Wing_Flush",
			"Narnoo/AirFilter", "Narnoo/AntirollF", "Narnoo/AntirollR", "Narnoo/BrakeF", "Narnoo/BrakeF_SE", "Narnoo/BrakeF_SR", "Narnoo/BrakeR",
			"Narnoo/BrakeR_SE", "Narnoo/BrakeR_SR", "Narnoo/Carburetor", "Narnoo/Carburetor_SE", "Narnoo/DBoxNR4", "Narnoo/DBoxNR4_SE",
			"Narnoo/Dashboard", "Narnoo/DriveBelt", "Narnoo/DriveShaft", "Narnoo/Engine_NRXV8", "Narnoo/Engine_NXV8", "Narnoo/Fan",
			"Narnoo/ExhaustManifold_V8", "Narnoo/ExhaustMidpipe_L_skirt", "Narnoo/ExhaustMidpipe_V_single_skirt", "Narnoo/ExhaustMidpipe_V_twin_skirt",
			"Narnoo/ExhaustMidpipe_V_single_vertical", "Narnoo/ExhaustMidpipe_V_twin_vertical", "Narnoo/Muffler_vertical", "Narnoo/Clock_Gauge",
			"Narnoo/ExhaustMidpipe_L_rear", "Narnoo/ExhaustMidpipe_V_single_rear", "Narnoo/ExhaustMidpipe_V_twin_rear", "Narnoo/Muffler_skirt",
			"Narnoo/Muffler_SE_skirt", "Narnoo/Muffler_rear", "Narnoo/FuelLevel_Gauge", "Narnoo/GearBox_D4", "Narnoo/Generator", "Narnoo/HalfAxle",
			"Narnoo/HeadLightL", "Narnoo/HeadLightR", "Narnoo/HubF", "Narnoo/HubR", "Narnoo/Ignition", "Narnoo/Ignition_Sport", "Narnoo/OilFilter",
			"Narnoo/OilTemp_Gauge", "Narnoo/RPM_Gauge", "Narnoo/Radiator", "Narnoo/Sparks", "Narnoo/Sparks_Sport", "Narnoo/Speedometer_Gauge",
			"Narnoo/Starter", "Narnoo/Steering", "Narnoo/SteeringSE", "Narnoo/SteeringWheel", "Narnoo/SuspensionF", "Narnoo/SuspensionR",
			"Narnoo/SuspensionSE_F", "Narnoo/SuspensionSE_R", "Narnoo/SwaybarF_Bottom", "Narnoo/SwaybarF_Top", "Narnoo/SwaybarR", "Narnoo/TailLightL",
			"Narnoo/TailLightR", "Narnoo/WaterTemp_Gauge", "Narnoo/Wing", "Narnoo/Wing_Rush",
			"Wanja/AirFilter", "Wanja/AntirollF", "Wanja/AntirollR", "Wanja/BrakeF", "Wanja/BrakeF_SE", "Wanja/BrakeF_SR", "Wanja/BrakeR",
			"Wanja/BrakeR_SE", "Wanja/BrakeR_SR", "Wanja/Carburetor", "Wanja/Carburetor_SE", "Wanja/DBoxR2", "Wanja/DBoxR2_LS", "Wanja/DBoxR2_LW",
			"Wanja/DBoxR2_SE", "Wanja/DBoxR4", "Wanja/Dashboard", "Wanja/DriveBeltL6", "Wanja/DriveBeltV8", "Wanja/DriveShaft", "Wanja/Engine_WGT8",
			"Wanja/Engine_XL6", "Wanja/ExhaustManifold_L6", "Wanja/ExhaustManifold_V8", "Wanja/ExhaustMidpipe_L_rear", "Wanja/ExhaustMidpipe_V_single_rear",
			"Wanja/ExhaustMidpipe_V_twin_rear", "Wanja/ExhaustMidpipe_L_skirt", "Wanja/ExhaustMidpipe_V_single_skirt", "Wanja/ExhaustMidpipe_V_twin_skirt",
			"Wanja/Muffler_rear", "Wanja/Muffler_SE_rear", "Wanja/Muffler_skirt", "Wanja/Fan", "Wanja/FuelLevel_Gauge", "Wanja/GearBox_D3",
			"Wanja/GearBox_D4", "Wanja/GearBox_D4R", "Wanja/GearBox_D5", "Wanja/Generator", "Wanja/HalfAxle", "Wanja/HeadLightL", "Wanja/HeadLightR",
			"Wanja/Horn", "Wanja/HubF", "Wanja/HubR", "Wanja/Ignition", "Wanja/Ignition_SE", "Wanja/Ignition_SE_Sport", "Wanja/Ignition_Sport",
			"Wanja/OilFilter", "Wanja/Radiator", "Wanja/Sparks", "Wanja/Sparks_Sport", "Wanja/Speedometer_Gauge", "Wanja/Starter", "Wanja/Steering",
			"Wanja/SteeringWheel", "Wanja/SuspensionF", "Wanja/SuspensionR", "Wanja/SuspensionSE_F", "Wanja/SuspensionSE_R", "Wanja/Swaybar",
			"Wanja/TailLightL", "Wanja/TailLightR", "Wanja/WaterTemp_Gauge", "Wanja/Wing", "Wanja/Wing_Superflow",
			"Jingu/AirFilter", "Jingu/AntirollF", "Jingu/AntirollR", "Jingu/BrakeF", "Jingu/BrakeF_SE", "Jingu/BrakeF_SR", "Jingu/BrakeR",
			"Jingu/BrakeR_SE", "Jingu/BrakeR_SR", "Jingu/Carburetor", "Jingu/DBoxR2", "Jingu/DBoxR2W", "Jingu/DBoxR2_L", "Jingu/Dashboard",
			"Jingu/DriveBelt", "Jingu/DriveShaft", "Jingu/Engine_CV8", "Jingu/ExhaustManifold_V8", "Jingu/ExhaustMidpipe_L_rear",
			"Jingu/ExhaustMidpipe_V_single_rear", "Jingu/ExhaustMidpipe_V_twin_rear", "Jingu/ExhaustMidpipe_V_single_vertical",
			"Jingu/ExhaustMidpipe_V_twin_vertical", "Jingu/Muffler_rear", "Jingu/Muffler_SE_rear", "Jingu/Muffler_SE_vertical", "Jingu/Muffler_vertical",
			"Jingu/Fan", "Jingu/FuelLevel_Gauge", "Jingu/GearBox_D3", "Jingu/GearBox_D4", "Jingu/Generator", "Jingu/HalfAxle", "Jingu/HeadLightL",
			"Jingu/HeadLightR", "Jingu/Horn", "Jingu/HubF", "Jingu/HubR", "Jingu/Ignition", "Jingu/Ignition_Sport", "Jingu/OilFilter", "Jingu/Radiator",
			"Jingu/Sparks", "Jingu/Sparks_Sport", "Jingu/Speedometer_Gauge", "Jingu/Starter", "Jingu/Steering", "Jingu/SteeringSE", "Jingu/SteeringWheel",
			"Jingu/SuspensionF", "Jingu/SuspensionR", "Jingu/Swaybar", "Jingu/TailLightL", "Jingu/TailLightR", "Jingu/WaterTemp_Gauge",
			"Magura/AirFilter", "Magura/AntirollF", "Magura/AntirollR", "Magura/BatteryCharge_Gauge", "Magura/BatteryLevel_Gauge",
			"Magura/SmallClock_Gauge", "Magura/BrakeF", "Magura/BrakeF_SE", "Magura/BrakeF_SR", "Magura/BrakeR", "Magura/BrakeR_SE", "Magura/BrakeR_SR",
			"Magura/Carburetor", "Magura/DBoxR2", "Magura/DBoxR2_Factory", "Magura/DBoxR2_L", "Magura/DBoxR2_LW", "Magura/DBoxR4", "Magura/Dashboard",
			"Magura/DriveBelt", "Magura/DriveShaft", "Magura/Engine_XGTV8", "Magura/ExhaustManifold_V8", "Magura/ExhaustMidpipe_L_rear",
			"Magura/ExhaustMidpipe_V_single_rear", "Magura/ExhaustMidpipe_V_twin_rear", "Magura/ExhaustMidpipe_L_skirt",
			"Magura/ExhaustMidpipe_V_single_skirt", "Magura/ExhaustMidpipe_V_twin_skirt", "Magura/Muffler_rear", "Magura/Muffler_SE_rear",
			"Magura/Muffler_skirt", "Magura/Fan", "Magura/FuelLevel_Gauge", "Magura/GearBox_D4", "Magura/Generator", "Magura/HalfAxle",
			"Magura/HeadLightL", "Magura/HeadLightR", "Magura/Horn", "Magura/HubF", "Magura/HubR", "Magura/Ignition", "Magura/Ignition_Sport",
			"Magura/OilFilter", "Magura/OilTemp_Gauge", "Magura/RPM_Gauge", "Magura/Radiator", "Magura/Sparks", "Magura/Sparks_Sport",
			"Magura/Speedometer_Gauge", "Magura/Starter", "Magura/Steering", "Magura/SteeringWheel", "Magura/SuspensionF", "Magura/SuspensionR",
			"Magura/Swaybar", "Magura/TailLightL", "Magura/TailLightR", "Magura/WaterTemp_Gauge", "Magura/Wing", "Magura/Wing_Punisher",
			"Burnu/DragTire340x29R20", "Burnu/OffroadTire200x45R17", "Burnu/OffroadTire205x65R16", "Burnu/OffroadTire210x50R18",
			"Burnu/OffroadTire245x40R20", "Burnu/OffroadTire250x80R17", "Burnu/OffroadTire_Jarrah175x75R15", "Burnu/OffroadTire_Jarrah185x70R15",
			"Burnu/OffroadTire_Jarrah195x70R15", "Burnu/OffroadTire_Jarrah195x70R16", "Burnu/OffroadTire_Jarrah205x65R15",
			"Burnu/OffroadTire_Jarrah205x65R16", "Burnu/OffroadTire_Jarrah215x60R16", "Burnu/OffroadTire_Jarrah215x60R17",
			"Burnu/OffroadTire_Jarrah225x60R16", "Burnu/OffroadTire_Jarrah225x60R17", "Burnu/OffroadTire_Jarrah235x55R17",
			"Burnu/OffroadTire_Jarrah245x55R17", "Burnu/Rim200R17", "Burnu/Rim205R16", "Burnu/Rim210R18", "Burnu/Rim245R20", "Burnu/Rim250R17",
			"Burnu/Rim305R20", "Burnu/Rim340R20", "Burnu/RimGT245R20", "Burnu/RimTech245R20", "Burnu/RimGT285R20", "Burnu/RimLuxury245R20",
			"Burnu/RimLuxury265R20", "Burnu/RimLightning245R14", "Burnu/RimRush225R14", "Burnu/RimFirebird255R15", "Burnu/Rim_Jarrah175R15",
			"Burnu/Rim_Jarrah185R15", "Burnu/Rim_Jarrah195R15", "Burnu/Rim_Jarrah195R16", "Burnu/Rim_Jarrah205R15", "Burnu/Rim_Jarrah205R16",
			"Burnu/Rim_Jarrah215R16", "Burnu/Rim_Jarrah215R17", "Burnu/Rim_Jarrah225R16", "Burnu/Rim_Jarrah225R17", "Burnu/Rim_Jarrah235R17",
			"Burnu/Rim_Jarrah245R17", "Burnu/SlickTire200x45R17", "Burnu/SlickTire205x65R16", "Burnu/SlickTire210x50R18", "Burnu/SlickTire245x40R20",
			"Burnu/SlickTire250x80R17", "Burnu/SlickTire265x40R20", "Burnu/SlickTire285x35R20", "Burnu/SlickTire305x35R20",
			"Burnu/SlickTire_Jarrah175x75R15", "Burnu/SlickTire_Jarrah185x70R15", "Burnu/SlickTire_Jarrah195x70R15", "Burnu/SlickTire_Jarrah195x70R16",
			"Burnu/SlickTire_Jarrah205x65R15", "Burnu/SlickTire_Jarrah205x65R16", "Burnu/SlickTire_Jarrah215x60R16", "Burnu/SlickTire_Jarrah215x60R17",
			"Burnu/SlickTire_Jarrah225x60R16", "Burnu/SlickTire_Jarrah225x60R17", "Burnu/SlickTire_Jarrah235x55R17", "Burnu/SlickTire_Jarrah245x55R17",
			"Burnu/StreetTire200x45R17", "Burnu/StreetTire205x65R16", "Burnu/StreetTire210x50R18", "Burnu/StreetTire245x40R20",
			"Burnu/StreetTire250x80R17", "Burnu/StreetTire_Jarrah175x75R15", "Burnu/StreetTire_Jarrah185x70R15", "Burnu/StreetTire_Jarrah195x70R15",
			"Burnu/StreetTire_Jarrah195x70R16", "Burnu/StreetTire_Jarrah205x65R15", "Burnu/StreetTire_Jarrah205x65R16",
			"Burnu/StreetTire_Jarrah215x60R16", "Burnu/StreetTire_Jarrah215x60R17", "Burnu/StreetTire_Jarrah255x50R15",
			"Burnu/StreetTire_Jarrah225x60R16", "Burnu/StreetTire_Jarrah225x60R17", "Burnu/StreetTire_Jarrah235x55R17",
			"Burnu/StreetTire_Jarrah245x55R17", "Burnu/StreetTire_Jarrah225x50R14", "Burnu/StreetTire_Jarrah245x45R14",
			"Burnu/SlickTire_Jarrah225x50R14", "Burnu/SlickTire_Jarrah245x45R14", "Burnu/SlickTire_Jarrah255x50R15",
			"Burnu/OffroadTire_Jarrah225x50R14", "Burnu/OffroadTire_Jarrah245x45R14", "Burnu/OffroadTire_Jarrah255x50R15",
			"Burnu/Rim210R18Dragon", "Burnu/Rim225R19Muscle", "Burnu/Rim245R20Muscle", "Burnu/SlickTire225x40R19", "Burnu/StreetTire225x40R19",
			"Burnu/OffroadTire225x40R19",
			"Euroa1/BatteryCharge_Gauge_Racing", "Euroa1/ExhaustManifold_V6", "Euroa1/ExhaustManifold_V8", "Euroa1/BatteryLevel_Gauge_Racing",
			"Euroa1/Carburetor", "Euroa1/DBoxR2_L", "Euroa1/DBoxR2_LS", "Euroa1/DBoxR2_LW", "Euroa1/Clock_Gauge_Racing", "Euroa1/Dashboard_Racing",
			"Euroa1/Engine_RXV8", "Euroa1/FuelLevel_Gauge_Racing", "Euroa1/Ignition", "Euroa1/OilTemp_Gauge_Racing", "Euroa1/RPM_Gauge_Racing",
			"Euroa1/Speedometer_Gauge_Racing", "Euroa1/Supercharger_low", "Euroa1/Supercharger_normal", "Euroa1/SuspensionRE_F",
			"Euroa1/SuspensionRE_R", "Euroa1/WaterTemp_Gauge_Racing", "Euroa1/AirFilter_Sport",
			"Euroa2/AirFilter_Racing", "Euroa2/AirFilter_Extreme", "Euroa2/Carburetor", "Euroa2/Engine_XGTV8", "Euroa2/Ignition",
			"Euroa2/Ignition_L4_Racing", "Euroa2/Ignition_L6_Racing", "Euroa2/Ignition_V6_Racing", "Euroa2/Ignition_V8_Racing", "Euroa2/Sparks_Racing",
			"Euroa2/Supercharger_tower", "Euroa2/ExhaustManifold_L4_Racing", "Euroa2/ExhaustManifold_L6_Racing", "Euroa2/ExhaustManifold_V6_Racing",
			"Euroa2/ExhaustManifold_V8_Racing",
			"Euroa1/CarburetorL4", "Euroa1/Clutch", "Euroa1/DBoxR2_S1", "Euroa1/DBoxR2_S2", "Euroa1/DBoxR2_S3", "Euroa1/DBoxR2_S4", "Euroa1/DBoxR2_S5",
			"Euroa1/DBoxR2_S6", "Euroa1/DBoxR2_S7", "Euroa1/DBoxR2_S8", "Euroa1/DBoxR2_S9", "Euroa1/DBoxR2_S10", "Euroa1/DBoxR2_S11", "Euroa1/DBoxR2_W1",
			"Euroa1/DBoxR2_W2", "Euroa1/DBoxR2_W3", "Euroa1/DriveBeltL4", "Euroa1/DriveBeltL6", "Euroa1/DriveBeltV6", "Euroa1/DriveBeltV8",
			"Euroa1/GearBox_D3O", "Euroa1/GearBox_D3R", "Euroa1/GearBox_D4D", "Euroa1/GearBox_D4WL", "Euroa1/GearBox_D4WN", "Euroa1/GearBox_D5BB",
			"Euroa1/GearBox_D5O", "Euroa1/GearBox_D6P", "Euroa1/HubF", "Euroa1/HubR", "Euroa1/OilFilter",
			"Euroa2/CarburetorV6", "Euroa2/DBoxR4_ONE", "Euroa2/DBoxR4_S1", "Euroa2/DBoxR4_S2", "Euroa2/DBoxR4_S3", "Euroa2/DBoxR4_W1",
			"Euroa2/DBoxR4_W2", "Euroa2/DBoxR4_W3", "Euroa2/Engine_XV6",
			"Panania/AirFilter", "Panania/AntirollF", "Panania/AntirollR", "Panania/BrakeF", "Panania/BrakeF_SE", "Panania/BrakeF_SR", "Panania/BrakeR",
			"Panania/BrakeR_SE", "Panania/BrakeR_SR", "Panania/CarburetorL", "Panania/CarburetorV", "Panania/Clock_Gauge", "Panania/SmallClock_Gauge",
			"Panania/DBoxR2", "Panania/DBoxR2_L", "Panania/DBoxR2_SE", "Panania/DBoxR4", "Panania/Dashboard", "Panania/DriveBeltL4",
			"Panania/DriveBeltV6", "Panania/DriveShaft", "Panania/Engine_SLX4", "Panania/Engine_SVX6", "Panania/ExhaustManifold_L4",
			"Panania/ExhaustManifold_V6", "Panania/ExhaustMidpipe_L_rear", "Panania/ExhaustMidpipe_V_single_rear", "Panania/ExhaustMidpipe_V_twin_rear",
			"Panania/ExhaustMidpipe_L_skirt", "Panania/ExhaustMidpipe_V_single_skirt", "Panania/ExhaustMidpipe_V_twin_skirt", "Panania/Muffler_rear",
			"Panania/Muffler_SE_rear", "Panania/Muffler_skirt", "Panania/Fan", "Panania/FuelLevel_Gauge", "Panania/GearBox_D5", "Panania/GearBox_D6",
			"Panania/Generator", "Panania/HalfAxle", "Panania/HeadLightL", "Panania/HeadLightR", "Panania/Horn", "Panania/HubF", "Panania/HubR",
			"Panania/IgnitionL4", "Panania/IgnitionL4_Sport", "Panania/IgnitionV6", "Panania/IgnitionV6_Sport", "Panania/OilFilter", "Panania/RPM_Gauge",
			"Panania/Radiator", "Panania/Sparks", "Panania/Sparks_Sport", "Panania/Speedometer_Gauge", "Panania/Starter", "Panania/Steering",
			"Panania/SteeringWheel", "Panania/SuspensionF", "Panania/SuspensionR", "Panania/SuspensionSE_F", "Panania/SuspensionSE_R",
			"Panania/SuspensionShort_F", "Panania/SuspensionShort_R", "Panania/Swaybar", "Panania/TailLightL", "Panania/TailLightR",
			"Panania/WaterTemp_Gauge", "Panania/Wing",
			"Walea/HardTop", "Walea/SoftTop", "Buthanbang/HardTop", "Buthanbang/SoftTop", "Wanja/HardTop", "Wanja/SoftTop", "Buthanbang/HardTop_flat",
			"Wanja/HardTop_flat",
			"Camira/CarburetorL", "Camira/CarburetorV", "Camira/DriveBeltV6", "Camira/Engine_GTV6", "Camira/Engine_SL6", "Camira/IgnitionV6",
			"Camira/IgnitionV6_Sport", "Camira/SuspensionSE_F", "Camira/SuspensionSE_R", "Camira/AirFilter", "Camira/AntirollF", "Camira/AntirollR",
			"Camira/BrakeF", "Camira/BrakeF_SE", "Camira/BrakeF_SR", "Camira/BrakeR", "Camira/BrakeR_SE", "Camira/BrakeR_SR", "Camira/DBoxR2",
			"Camira/DBoxR2_Factory", "Camira/DBoxR2_L", "Camira/DBoxR4", "Camira/Dashboard", "Camira/Clock_Gauge", "Camira/SmallClock_Gauge",
			"Camira/DriveBelt", "Camira/DriveShaft", "Camira/ExhaustManifold_L6", "Camira/ExhaustManifold_V6", "Camira/ExhaustMidpipe_L_skirt",
			"Camira/ExhaustMidpipe_V_single_skirt", "Camira/ExhaustMidpipe_V_twin_skirt", "Camira/ExhaustMidpipe_L_rear",
			"Camira/ExhaustMidpipe_V_single_rear", "Camira/ExhaustMidpipe_V_twin_rear", "Camira/Muffler_skirt", "Camira/Muffler_SE_skirt",
			"Camira/Muffler_rear", "Camira/Fan", "Camira/FuelLevel_Gauge", "Camira/GearBox_D4", "Camira/Generator", "Camira/HalfAxle",
			"Camira/HeadLightL", "Camira/HeadLightR", "Camira/Horn", "Camira/HubF", "Camira/HubR", "Camira/Ignition", "Camira/Ignition_Sport",
			"Camira/OilFilter", "Camira/RPM_Gauge", "Camira/Radiator", "Camira/Sparks", "Camira/Sparks_Sport", "Camira/Speedometer_Gauge",
			"Camira/Starter", "Camira/Steering", "Camira/SteeringWheel", "Camira/SuspensionF", "Camira/SuspensionR", "Camira/Swaybar",
			"Camira/TailLightL", "Camira/TailLightR", "Camira/WaterTemp_Gauge", "Camira/Wing", "Camira/Wing_Punisher",
			"Kanji/CarburetorL4", "Kanji/CarburetorL6", "Kanji/DriveBeltL4", "Kanji/Engine_LX4", "Kanji/Engine_LX6", "Kanji/IgnitionL4",
			"Kanji/IgnitionL4_Sport", "Kanji/SuspensionSE_F", "Kanji/SuspensionSE_R", "Kanji/AirFilter", "Kanji/AntirollF", "Kanji/AntirollR",
			"Kanji/BrakeF", "Kanji/BrakeF_SE", "Kanji/BrakeF_SR", "Kanji/BrakeR", "Kanji/BrakeR_SE", "Kanji/BrakeR_SR", "Kanji/DBoxR2",
			"Kanji/DBoxR2_Factory", "Kanji/DBoxR2_L", "Kanji/DBoxR4", "Kanji/Dashboard", "Kanji/DriveBeltL6", "Kanji/DriveShaft",
			"Kanji/ExhaustManifold_L4", "Kanji/ExhaustManifold_L6", "Kanji/ExhaustMidpipe_L_rear", "Kanji/ExhaustMidpipe_V_single_rear",
			"Kanji/ExhaustMidpipe_V_twin_rear", "Kanji/ExhaustMidpipe_L_skirt", "Kanji/ExhaustMidpipe_V_single_skirt", "Kanji/ExhaustMidpipe_V_twin_skirt",
			"Kanji/Muffler_rear", "Kanji/Muffler_SE_rear", "Kanji/Muffler_skirt", "Kanji/Fan", "Kanji/FuelLevel_Gauge", "Kanji/GearBox_D5",
			"Kanji/Generator", "Kanji/HalfAxle", "Kanji/HeadLightL", "Kanji/HeadLightR", "Kanji/Horn", "Kanji/HubF", "Kanji/HubR", "Kanji/IgnitionL6",
			"Kanji/IgnitionL6_Sport", "Kanji/OilFilter", "Kanji/RPM_Gauge", "Kanji/Radiator", "Kanji/Sparks", "Kanji/Sparks_Sport",
			"Kanji/Speedometer_Gauge", "Kanji/Clock_Gauge", "Kanji/SmallClock_Gauge", "Kanji/Starter", "Kanji/Steering", "Kanji/SteeringWheel",
			"Kanji/SteeringSE", "Kanji/SuspensionF", "Kanji/SuspensionR", "Kanji/Swaybar", "Kanji/TailLightL", "Kanji/TailLightR",
			"Kanji/WaterTemp_Gauge", "Kanji/Wing", "Kanji/Wing_SE", "Kanji/Wing_Lightning",
			"Walea/AirFilter_Sport", "Buthanbang/AirFilter_Sport", "Narnoo/AirFilter_Sport", "Wanja/AirFilter_Sport", "Jingu/AirFilter_Sport",
			"Magura/AirFilter_Sport", "Panania/AirFilter_Sport", "Camira/AirFilter_Sport", "Kanji/AirFilter_Sport"
		};

		/// <summary>
		/// Catalog shared by every query. It starts empty and grows only through ParseBrand, which
		/// appends and then sorts it by product ID. GetTypesByBrand also re-sorts it in place, so
		/// later scans see that order instead.
		/// </summary>
		private List<ShopItem> items = new List<ShopItem>();

		/// <summary>
		/// Brands whose prefab entries are already in items. ParseBrand checks this list so each
		/// brand's parts are appended at most once.
		/// </summary>
		private List<Brand> parsedBrands = new List<Brand>();

		/// <summary>
		/// Set once the localized product keys have been turned into items. That step therefore
		/// runs only on the first ParseBrand call, whichever brand it is for.
		/// </summary>
		private bool parsedBlueprints = false;

		public Shop()
		{
			items.Clear();
			parsedBrands.Clear();
		}

		/// <summary>
		/// Returns up to maxCount items, in the current order of items, whose product ID begins
		/// with productID and whose brand and category are both in the given lists. An empty
		/// productID matches every item. Only brands already loaded through ParseBrand or GetItem
		/// can be found. The two lists are only read, even though they are passed by reference.
		/// </summary>
		public ShopItem[] Search(string productID, int maxCount, CatalogFilter filter, ref List<Brand> brands, ref List<Category> categories)
		{
			List<ShopItem> list = new List<ShopItem>();
			foreach (ShopItem item in items)
			{
				if (item.productID.StartsWith(productID) && brands.Contains(item.brand) && categories.Contains(item.category))
				{
					// A null filter accepts every item that passed the ID, brand and category
					// tests.
					if (filter == null || filter.IsValid(item))
					{
						list.Add(item);
						// The count is checked after adding, so a maxCount of 0 or less still
						// yields one item. With maxCount 0, the first match makes Count 1, 1 >= 0
						// holds, and the loop stops.
						if (list.Count >= maxCount)
						{
							break;
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Lists the loaded items of the given brands that pass the filter (null accepts all).
		/// Optionally it adds parts of other brands that each brand's blueprint names, then sorts
		/// the whole result by CATEGORY. Parts from other brands are found only if those brands are
		/// already loaded, and they are added without going through catalogFilter.
		/// </summary>
		public ShopItem[] GetItemsByBrand(CatalogFilter catalogFilter, bool withGenericParts, params Brand[] list)
		{
			List<ShopItem> result = new List<ShopItem>();
			// Copied into a list so Contains can test membership. An empty params array gives an
			// empty first pass and no blueprints to read.
			List<Brand> brands = new List<Brand>(list);
			foreach (ShopItem item in items)
			{
				if (brands.Contains(item.brand) && (catalogFilter == null || catalogFilter.IsValid(item)))
				{
					result.Add(item);
				}
			}
			if (withGenericParts)
			{
				foreach (Brand browsedBrand in brands)
				{
					// Blueprint text assets live under VFactory.blueprintsPath, one per brand,
					// named by the enum value's ToString(). A brand with no such asset is skipped
					// and the loop moves to the next brand.
					string path = VFactory.blueprintsPath + browsedBrand.ToString();
					TextAsset textAsset = Resources.Load<TextAsset>(path);
					if (textAsset == null)
					{
						continue;
					}
					string blueprint = textAsset.text;
					// Finding the text template, anywhere in a blueprint stops the generic pass
					// entirely. The break leaves the brand loop, so brands after this one in the
					// list are not read either. Items already added stay in the result and are
					// still sorted.
					if (blueprint.Contains("template,"))
					{
						break;
					}
					StringReader stringReader = new StringReader(blueprint);
					for (string line = stringReader.ReadLine(); line != null; line = stringReader.ReadLine())
					{
						line = line.Trim();
						// Lines are trimmed first, so indented comment markers still count. Blank
						// lines and lines starting with ;, // or # are skipped.
						if (line.Length != 0 && !line.StartsWith(";") && !line.StartsWith("//") && !line.StartsWith("#"))
						{
							string[] fields = line.Split(new char[1] { ',' });
							// Lines with fewer than five comma-separated fields are ignored. Field
							// 4 names the part's brand and field 3 its part name; both are trimmed
							// before use.
							if (fields.Length >= 5)
							{
								// Enum.Parse throws if field 4 is not the name of a Brand value,
								// and that exception leaves the whole call.
								Brand brand = (Brand)Enum.Parse(typeof(Brand), fields[4].Trim());
								// Parts of the browsed brand itself already came in through the
								// first loop, and Burnu parts are excluded here. For example, a
								// line ending in Rim200R17,Burnu adds nothing.
								if (brand != browsedBrand && brand != Brand.Burnu)
								{
									string partName = fields[3].Trim();
									// Only the first loaded item with that brand and name is
									// taken. A part named on two lines, or by two browsed brands,
									// is added once per mention, so the result can hold
									// duplicates.
									foreach (ShopItem candidate in items)
									{
										if (candidate.brand == brand && candidate.name == partName)
										{
											result.Add(candidate);
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			// Sorting happens last, so the generic parts are placed by the comparer among the
			// brand's own items rather than left at the end.
			result.Sort(new ShopItemComparer(OrderBy.CATEGORY));
			return result.ToArray();
		}

		/// <summary>
		/// Returns loaded items of exactly one category whose brand is in brands and that pass the
		/// filter (null accepts all), sorted by orderBy. The brands list is only read. Like the
		/// other scans, this finds only brands already parsed.
		/// </summary>
		public ShopItem[] GetItemsByCategory(CatalogFilter catalogFilter, Category category, OrderBy orderBy, ref List<Brand> brands)
		{
			List<ShopItem> list = new List<ShopItem>();
			foreach (ShopItem item in items)
			{
				if (item.category == category && brands.Contains(item.brand) && (catalogFilter == null || catalogFilter.IsValid(item)))
				{
					list.Add(item);
				}
			}
			list.Sort(new ShopItemComparer(orderBy));
			return list.ToArray();
		}

		/// <summary>
		/// Collects the distinct component types of one loaded brand, in the order they appear in
		/// items. Repeats are dropped by a linear Contains check, so each type appears once.
		/// </summary>
		public VComponent[] GetTypesByBrand(Brand brand, OrderBy orderBy = OrderBy.CATEGORY)
		{
			List<VComponent> list = new List<VComponent>();
			foreach (ShopItem item in items)
			{
				if (item.brand == brand && !list.Contains(item.type))
				{
					list.Add(item.type);
				}
			}
			// This sort runs after the list is built, so orderBy does not affect the returned
			// array. Instead it reorders the shared items list, which changes the order in which
			// Search and the other scans visit and return items.
			items.Sort(new ShopItemComparer(orderBy));
			return list.ToArray();
		}

		/// <summary>
		/// Finds the item with exactly this product ID, loading candidate brands first. Every brand
		/// whose name shares the first character of productID is parsed, and a brand named None is
		/// compared as General. So an ID starting with G loads that brand and any other brand whose
		/// name starts with G. Brands already parsed add nothing, so repeat lookups cost only the
		/// scans. Returns null when nothing matches.
		/// </summary>
		public ShopItem GetItem(string productID)
		{
			// An empty productID skips loading and only searches items already loaded.
			if (productID.Length > 0)
			{
				Brand[] values = (Brand[])Enum.GetValues(typeof(Brand));
				foreach (Brand brand in values)
				{
					string text = brand.ToString();
					if (text == "None")
					{
						text = "General";
					}
					// This overload with length 1 compares just the first character of each
					// string, using the current culture and case-sensitively.
					if (string.Compare(productID, 0, text, 0, 1) == 0)
					{
						ParseBrand(brand);
					}
				}
			}
			// The exact-match scan covers every loaded brand, not only those parsed just above,
			// and returns the first item whose ID is equal.
			foreach (ShopItem item in items)
			{
				if (item.productID == productID)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Loads a brand's parts into items; repeat calls for the same brand add nothing. The first
		/// call of any kind also turns every key of the products section of I18n into a localized
		/// item. Because a brand is always new on that first call, the product-ID sort that follows
		/// also orders those localized items.
		/// </summary>
		public void ParseBrand(Brand brand)
		{
			if (!parsedBlueprints)
			{
				foreach (string productKey in I18n.Instance.Keys("products"))
				{
					ShopItem item = new ShopItem(productKey, true);
					items.Add(item);
				}
				parsedBlueprints = true;
			}
			if (!parsedBrands.Contains(brand))
			{
				// The brand is recorded before its items are built. If a ShopItem constructor
				// throws partway, later calls treat the brand as loaded and do not retry.
				parsedBrands.Add(brand);
				// The trailing slash makes the prefix match the whole folder name. Without it, a
				// brand could pick up another folder whose name merely begins with the same
				// letters, such as one that extends it by a digit.
				string prefix = brand.ToString() + "/";
				foreach (string prefabPath in prefabs)
				{
					if (prefabPath.StartsWith(prefix))
					{
						ShopItem part = new ShopItem(prefabPath, false);
						items.Add(part);
					}
				}
				// Sorting only when a brand was newly added means calls for already-loaded brands
				// leave items untouched. The order follows ShopItemComparer with PRODUCTID.
				items.Sort(new ShopItemComparer(OrderBy.PRODUCTID));
			}
		}

		/// <summary>
		/// Walks the Category values in declaration order and returns the first whose type list
		/// contains type, or None when no list does. Wheel and None have no table entry and are
		/// passed over by the TryGetValue check. For example, VComponent.SwayBar resolves to
		/// Suspension, while VComponent.AntiRollBar resolves to Swaybar.
		/// </summary>
		public static Category GetCategoryForType(VComponent type)
		{
			Category[] values = (Category[])Enum.GetValues(typeof(Category));
			foreach (Category category in values)
			{
				VComponent[] types;
				if (!categoryTypes.TryGetValue(category, out types))
				{
					continue;
				}
				foreach (VComponent vComponent in types)
				{
					if (vComponent == type)
					{
						return category;
					}
				}
			}
			return Category.None;
		}
	}
}
