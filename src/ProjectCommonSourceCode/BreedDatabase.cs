using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GameCodeShared
{
	/// Enumerates types of cub.
	public class BreedDatabase
    {
		public const string c_filePath = "GameLogic/BreedDatabase.xml";

        /// the type of the NPC cat.
        public enum CubType
        {
			/// <summary>
			/// Cat must stay the first member. default(CubType) is Cat, and the unknown-breed
			/// fallbacks rely on that.
			/// </summary>
			Cat,
            SmallBear,
            LargeBear,
			TeddyBear,
        }
        
        /// info on a breed.
        public struct BreedData
        {
            [XmlAttribute] public CatID ID;
            [XmlAttribute] public CubType Type;
            [XmlAttribute] public uint Dirt;
        }
		
		/// <summary>
		/// Stays null until EnsureInit has loaded the file. After that it is never rebuilt.
		/// </summary>
		static Dictionary<CatID, BreedData> s_dict;
		
		///the default breed when we are unable to load from the database xml.
		static BreedData s_defaultBreed = new BreedData();
		
		/// Read in the Breed data from the database xml.
		public static void EnsureInit()
		{
			if (s_dict == null)
			{
				using (System.Xml.XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(c_filePath, false))
                {
                    // The root element must be "ArrayOfBreedData", which is the default root name
                    // for a BreedData[] serializer.
                    XmlSerializer serializer = new XmlSerializer(typeof(BreedData[]));
                    var breeds = (BreedData[])serializer.Deserialize(reader);
                    // The dictionary is only created after Deserialize succeeds. If reading
                    // throws, s_dict stays null and the next call tries the file again.
                    s_dict = new Dictionary<CatID, BreedData>();
                    foreach (BreedData breed in breeds)
                    {
						// If an ID appears more than once, the last entry wins without an error.
						s_dict[breed.ID] = breed;
                    }
                }
			}
		}

        public static BreedData GetBreedData(CatID _id)
        {
			EnsureInit();
            return s_dict.ContainsKey(_id) ? s_dict[_id] : s_defaultBreed;
        } 

        /// Get the type of a given breed.
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>the CubType for the breed.</returns>
        public static CubType GetType(CatID _id)
        {
			EnsureInit();
			// An unknown ID gives Cat, the same value as s_defaultBreed.Type.
			return s_dict.ContainsKey(_id) ? s_dict[_id].Type : CubType.Cat;
        }
        
        /// Is the given breed a cat?
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>true of false.</returns>
        public static bool IsCat(CatID _id)
        {
            return GetType(_id) == CubType.Cat;
        }
        
        /// Is the given breed a bear?
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>true of false.</returns>
        public static bool IsBear(CatID _id) {
            // Every non-cat type counts as a bear here, TeddyBear included.
            return !IsCat(_id);
        }
        
        /// determine whether the given breed is the large bear.
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>true or false.</returns>
        public static bool IsLarge(CatID _id)
        {
            return GetType(_id) == CubType.LargeBear;
        }
        
        /// Get the index of the splat map used
        public static uint GetDirtMapIdx(CatID _id)
        {
            // Unknown breeds get dirt map 0 from the default breed.
            return GetBreedData(_id).Dirt;
        }
        
        /// Get the name of the model to use for the collar.
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>the resource name of the collar model.</returns>
        public static string GetCollarModelName(CatID _id)
        {
            switch(GetType(_id)) {
                case CubType.SmallBear:
                    return "CollarModel_Bear";
                
                case CubType.LargeBear:
                    return "CollarModel_Large";

				// TeddyBear uses the large collar.
				case CubType.TeddyBear:
                    return "CollarModel_Large";
                
                case CubType.Cat:
                default:
                    return "CollarModel";
            }
            
        }

        
        /// Get the name of the model to use for the pendant.
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>the resource name of the pendant model.</returns>
        public static string GetPendantModelName(CatID _id)
        {
            switch(GetType(_id)) {
                case CubType.SmallBear:
                    return "PendantModel_Bear";
                
                case CubType.LargeBear:
                    return "PendantModel_Large";
				
				// TeddyBear uses the large pendant.
				case CubType.TeddyBear:
                    return "PendantModel_Large";
				
                case CubType.Cat:
                default:
                    return "PendantModel";
            }
            
        }
        
        /// Get the name of the audio clip group to use for the current breed.
        /// <param name="_id">the identifier of the breed.</param>
        /// <returns>the clip group name.</returns>
        public static string GetAudioGroupName(CatID _id) {
            switch(GetType(_id)) {
                case CubType.SmallBear:
                case CubType.LargeBear:
                    return "BearAudio";

				// Unlike the models, TeddyBear has its own audio group and does not share the bear
				// one.
				case CubType.TeddyBear:
					return "TeddyAudio";
                    
                case CubType.Cat:
                default:
                    return "CatAudio";
            }
        }
    }
}
