namespace GameCodeShared {

	// Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class StackableState
	{
        public uint m_itemCount = 0;
		public ItemPlayHistory m_history = new ItemPlayHistory();

        public uint ItemCount { get { return m_itemCount; } }
		public ItemPlayHistory History { get { return m_history; } }
        
        public void AddOne()
        {
            m_itemCount += 1;
        }

        /// <summary>
        /// Expects at least one item in stock. Each use also adds one to the play count.
        /// </summary>
        public void UseOneAndTouch()
        {
            m_itemCount -= 1;
            m_history.Touch();
        }
    };

}
