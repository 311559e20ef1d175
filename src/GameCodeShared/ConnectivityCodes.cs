/*
 * Converts between one-byte item and breed codes and the game's UnlockableItemID and CatID values
 * by matching member names. Each private byte enum holds codes whose names equal the target enum's
 * names apart from case, so a conversion runs from code to name string to Enum.Parse, or the
 * reverse. A code's value is its position in its enum, so inserting or reordering members changes
 * what existing bytes decode to. Decoding checks the byte against its enum first, while encoding
 * relies on Enum.Parse and throws when a name has no counterpart.
 */
namespace GameCodeShared
{
	public class ConnectivityCodes
	{
		/// <summary>
		/// Codes 57 to 81 have no member, so GetCatID rejects them.
		/// </summary>
		private enum CatConnectivityCode : byte
		{
			cheetah,
			cheetahplush,
			cheetahasiatic,
			cheetahsaharan,
			cheetahking,
			jaguar,
			jaguargoldmans,
			jaguarwhite,
			jaguarwhiteplush,
			jaguarblack,
			jaguarblackplush,
			jaguarpurple,
			leopardafrican,
			leopardafricanplush,
			leopardpersian,
			leopardclouded,
			leopardcloudedplush,
			snowleopard,
			snowleopardamur,
			lionwhite,
			lionafrican,
			lionafricanplush,
			lionasiatic,
			tigerbengal,
			tigerbengalplush,
			tigerwhite,
			tigertabby,
			tigerindochinese,
			tigersiberian,
			tigersiberianplush,
			tigermaltese,
			tigerpink,
			tigeramazon,
			tigerpeltevel,
			tigermelrifen,
			tigertarget,
			tigerjalvavia,
			tigerpreorder01,
			tigerpreorder02,
			tigerpreorder03,
			tigerpreorder04,
			lynxiberian,
			lynxeurasian,
			lynxcanadian,
			lynxbobcat,
			lynxbobcatplush,
			caracal,
			cougar,
			serval,
			servalplush,
			jaguarundi,
			sabertooth,
			sabertoothplush,
			ocelot,
			goldencat,
			fishingcat,
			geoffroyscat,
			// Skipped series (as same Breed IDs as SteamNewExp)
			bali = 82,
			/// <summary>
			/// Counting on from 82, caspian is 83 and tiglon is 91.
			/// </summary>
			caspian,
			cavelion,
			flathead,
			iriomote,
			liger,
			marbled,
			sandcat,
			scimitar,
			tiglon,
			// New breeds - as Breed IDs are not same as SteamNewExp
			babcamo = 92,
			/// <summary>
			/// Counting on from 92, babkoala is 93 and redpandabear is 96.
			/// </summary>
			babkoala,
			babmidnight,
			babpolar,
			redpandabear
		}

		private enum CollarConnectivityCode : byte
		{
			collar_none,
			collar_leatherbrown,
			collar_leatherpink,
			collar_leatherblue,
			collar_squarestudblack,
			collar_squarestudred,
			collar_squarestudwhite,
			collar_roundstudbrown,
			collar_roundstudred,
			collar_roundstudwhite,
			collar_patchworkblue,
			collar_patchworkpink,
			collar_patchworkred,
			collar_denimblue,
			collar_denimpaws,
			collar_denimsquares,
			collar_princesspink,
			collar_princessblue,
			collar_princesspurple,
			collar_fakeleatherbrown,
			collar_fakeleatherblack,
			collar_fakeleatherred,
			collar_flowersplain,
			collar_flowersspots,
			collar_flowersstripey,
			collar_chainmetal,
			collar_chainpink,
			collar_chainblack,
			collar_rockskullblack,
			collar_rockskullpink,
			collar_rockskullsilver,
			collar_stitchedred,
			collar_stitchedblue,
			collar_stitchedpurple,
			collar_stitchedamazon,
			collar_stitchedpeltevel,
			collar_stitchedmelrifen,
			collar_stitchedtarget,
			collar_stitchedjalvavia,
			collar_stitchedpreorder01,
			collar_stitchedpreorder02,
			collar_stitchedpreorder03,
			collar_stitchedpreorder04,
			collar_hitechdark,
			collar_hitechgreen,
			collar_hitechred,
			collar_stitchedpink = 47, // New 120418
			/// <summary>
			/// Counting on from 47, this is 48 and collar_hitechgold is 52. 46 has no member, so
			/// GetCollarID rejects it.
			/// </summary>
			collar_princesswhite,
			collar_flowersdaisy, // Out of order for practical reasons
			collar_roundstudpink,
			collar_fakeleatherpurple,
			collar_hitechgold,
		}

		private enum PendantConnectivityCode : byte
		{
			pendant_none,
			pendant_heart,
			pendant_star,
			pendant_bell,
			pendant_rubberduck,
			pendant_buttons,
			pendant_cat,
			pendant_skull,
			pendant_diamond,
			pendant_apple,
			pendant_bone,
			pendant_catmetal,
			pendant_catwooden,
			pendant_compass,
			pendant_doggy,
			pendant_globe,
			pendant_guitar,
			pendant_ladybug,
			pendant_lucky,
			pendant_mystery,
			pendant_pawmetal,
			pendant_pawweird,
			pendant_rainbowtree,
			pendant_robot,
			pendant_rocket,
			pendant_shipswheel,
			pendant_starmedal,
			pendant_rocketblack,
			pendant_stargold,
			pendant_robotgold,
			pendant_guitarblue,
			pendant_heartgold,
			pendant_diamondpink,
			pendant_diamondred
		}

		private enum EnvironmentConnectivityCode : byte
		{
			environment_glade,
			environment_beach,
			environment_jungle,
			environment_cherryblossom,
			environment_mountainlake,
			environment_glacier
		}

		#region IDFetch
		private static UnlockableItemID GetID(object _code, UnlockableItemID _minLegal, UnlockableItemID _maxLegal)
		{
			// A byte cast to an enum keeps its value even when no member has it, so IsDefined is
			// what catches bad input. GetCollarID(46) reaches the exception below.
			if (System.Enum.IsDefined(_code.GetType(), _code))
			{
				// Parse matches by name ignoring case, so collar_none resolves to
				// UnlockableItemID.Collar_None. A code with no same-named member makes Parse throw
				// instead.
				UnlockableItemID id = (UnlockableItemID)System.Enum.Parse(typeof(UnlockableItemID), _code.ToString(), true);
				return id;
			}
			throw new System.Exception("Unsupported or bogus item code");
		}

		private static byte GetCode(UnlockableItemID _id, UnlockableItemID _minLegal, UnlockableItemID _maxLegal, System.Type _codeType)
		{
			// This is the reverse lookup by name: Parse returns the boxed byte enum member and the
			// cast unboxes its value, e.g. Collar_None gives 0. An ID with no matching name, e.g.
			// GetCollarCode(UnlockableItemID.Camera), makes Parse throw.
			return (byte)System.Enum.Parse(_codeType, _id.ToString(), true);
		}

		public static UnlockableItemID GetCollarID(byte _collar)
		{
			// The byte is cast to the collar enum so GetID checks it against collar codes.
			// Pendants and environments follow the same pattern.
			return GetID((CollarConnectivityCode)_collar, UnlockableItemID.Collar_None, UnlockableItemID.Collar_StitchedPink);
		}

		public static byte GetCollarCode(UnlockableItemID _collar)
		{
			return GetCode(_collar, UnlockableItemID.Collar_None, UnlockableItemID.Collar_StitchedPink, typeof(CollarConnectivityCode));
		}

		public static UnlockableItemID GetPendantID(byte _pendant)
		{
			return GetID((PendantConnectivityCode)_pendant, UnlockableItemID.Pendant_None, UnlockableItemID.Pendant_StarGold);
		}

		public static byte GetPendantCode(UnlockableItemID _pendant)
		{
			return GetCode(_pendant, UnlockableItemID.Pendant_None, UnlockableItemID.Pendant_StarGold, typeof(PendantConnectivityCode));
		}

		public static UnlockableItemID GetEnvironmentID(byte _env)
		{
			// Environment codes 0 to 5 are accepted, and 6 and above throw.
			return GetID((EnvironmentConnectivityCode)_env, UnlockableItemID.Environment_Beach, UnlockableItemID.Environment_MountainLake);
		}

		public static byte GetEnvironmentCode(UnlockableItemID _env)
		{
			return GetCode(_env, UnlockableItemID.Environment_Beach, UnlockableItemID.Environment_MountainLake, typeof(EnvironmentConnectivityCode));
		}

		public static CatID GetCatID(byte _cat)
		{
			// IsDefined accepts a plain byte here because the enum's underlying type is byte. E.g.
			// 82 decodes to bali, then to the CatID with the same name apart from case.
			if (System.Enum.IsDefined(typeof(CatConnectivityCode), _cat))
			{
				CatConnectivityCode code = (CatConnectivityCode)_cat;
				CatID id = (CatID)System.Enum.Parse(typeof(CatID), code.ToString(), true);
				return id;
			}
			throw new System.Exception("Unsupported cub breed code. Very strange.");
		}

		public static byte GetCatCode(CatID _id)
		{
			// There is no range check here. A CatID whose name is missing from CatConnectivityCode
			// makes Parse throw.
			return (byte)System.Enum.Parse(typeof(CatConnectivityCode), _id.ToString(), true);
		}

		#endregion
	}
}
