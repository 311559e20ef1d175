namespace GameCodeShared {
    // Different types of items shouldn't use this directly, it's used in their state records.
	// Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class ItemPlayHistory
    {
        public uint m_playCount = 0;

        public uint PlayCount { get { return m_playCount; } }
        
        public void Touch()
        {
            m_playCount += 1;
        }

        public void Untouch()
        {
            // Stops at zero, so an Untouch without a matching Touch leaves the count at 0.
            if (m_playCount > 0)
            {
                m_playCount -= 1;
            }
        }
    };
}
