namespace EduApp32.Host
{
	/// <summary>
	/// Every id the definitions can name, locked packs included (TrainDefine, SightDefine and
	/// RailAttachmentDefine list only the unlocked ones at run time, and a save or the reward
	/// video may name any): the prefabs exist for all of them.
	/// </summary>
	internal static class Ids
	{
		/// <summary>
		/// Ids below 10 are zero-padded (Type01), so each id is matched as written.
		/// </summary>
		public static readonly string[] Trains =
		{
			"Type01", "Type02", "Type03", "Type04", "Type12", "Type13", "Type14", "Type36",
			"Type37", "Type38", "Type39", "Type05", "Type06", "Type07", "Type11", "Type22",
			"Type23", "Type24", "Type25", "Type26", "Type21", "Type27", "Type28", "Type29",
			"Type30", "Type31", "Type32", "Type33", "Type34", "Type35", "Type40", "Type41",
			"Type42", "Type43", "Type44", "Type45", "Type46", "Type47", "Type48", "Type49",
			"Type20", "Type50", "Type51", "Type52", "Type53", "Type54", "Type55", "Type56",
			"Type57", "Type58", "Type59", "Type60", "Type61", "Type62", "Type63", "Type64",
			"Type65", "Type66", "Type67", "Type68", "Type69", "Type70", "Type71", "Type72",
			"Type73", "Type74", "Type75", "Type76", "Type77", "Type78", "Type79", "Type80",
			"Type81", "Type82", "Type83", "Type84", "Type85", "Type86", "Type87", "Type88",
			"Type89", "Type90", "Type91", "Type92", "Type93", "Type94", "Type95", "Type96",
			"Type97", "Type98", "Type99", "Type100", "Type101", "Type102", "Type103", "Type104",
			"Type105", "Type106", "Type107", "Type108", "Type15", "Type16", "Type17", "Type18",
			"Type19", "Type08", "Type09", "Type10"
		};

		/// <summary>
		/// Some ids contain a dot (Block2.5x2.5). Each id is a whole name, not something to split.
		/// </summary>
		public static readonly string[] Sights =
		{
			"House1", "House2", "House3", "House4", "Shop1", "Shop2", "Shop3", "Shop4",
			"Shop5", "Shop6", "Block5x5", "Block10x10", "Block20x20", "Block5x5_slope1", "Block5x5_slope2", "Block2.5x2.5",
			"WaterSquare5x5", "WaterSquare10x10", "WaterSquare20x20", "WaterRound_0", "WaterRound_1", "WaterSquare2.5x2.5", "Tree1", "Tree2",
			"Tree3", "Tree4", "Tree5", "Tree6", "Tree7", "Tree8", "Tree9", "Tree10",
			"Tree11", "Tree12", "Apartment1", "Apartment2", "Apartment3", "Apartment4", "Apartment5", "Apartment6",
			"Building1", "Building2", "Building3", "Building4", "Building5", "Building6", "Construction1", "Construction2",
			"Construction3", "Construction4", "Factory1", "FactoryTower", "Church1", "Museum1", "Windmill1", "BigBuilding1",
			"FerrisWheel1", "Stadium1", "Statue1", "Tower1", "Tower2", "Tower3", "Farm1", "Farm2",
			"Farm3", "Farm4", "ChinatownEntrance", "FarmWindmill", "AbenoHarukasu", "TreeSakura1", "TreeSakura2", "TreeSakura3",
			"TreeSakura4", "Torii", "Tsutenkaku", "BigSight", "JapCastle", "TokyoTower", "SanjyuTower"
		};

		/// <summary>
		/// Left and right tunnel curves are separate ids (_R, _L), as are the slanted bridge
		/// pieces.
		/// </summary>
		public static readonly string[] RailAttachments =
		{
			"Bridge", "Platform", "Station", "Tunnel_S0", "Tunnel_S1", "Tunnel_S2", "Tunnel_C0_R", "Tunnel_C0_L",
			"Tunnel_C1_R", "Tunnel_C1_L", "Crossing1", "Crossing2", "Station_elevated", "Platform_elevated", "Bridge_Arch_bottom", "Bridge_Arch_bottom_slant",
			"Bridge_Arch_up", "Bridge_Arch_up_slant", "Bridge_Digit_bottom", "Bridge_Digit_bottom_slant", "Station_local", "Platform_local", "Station_island", "Platform_island"
		};
	}
}
