using GameCodeShared;

namespace GameCodeShared {	
    // Everything specific to an individual cat breed's save state.
	// Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class CatBreedState
    {
        /// <summary>
        /// Static, so one validator serves every breed.
        /// </summary>
        public static NameValidationDelegate NameValidWithCurrentFont;
        public delegate bool NameValidationDelegate(string _name);
        
        private string m_name;
		public ItemPlayHistory m_history = new ItemPlayHistory();
        
        public string Name 
		{			
			// Returns null unless a validator is set and accepts the stored name. The stored name
			// itself is kept either way.
			get { return (NameValidWithCurrentFont != null && NameValidWithCurrentFont(m_name)) ? m_name : null; } 
			set { m_name = value; } 
		}		
        public ItemPlayHistory History { get { return m_history; } }
    };

}
