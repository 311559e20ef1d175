/*
 * Holds one Unicode code point with two flags: one marks that the character may not begin a unit,
 * the other that it may not end one. Only the constructor sets the fields, so each value is
 * read-only.
 */
namespace GUIEngine
{
	public struct BreakInfo
	{
		private uint m_Character;

		private bool m_IsNonBeginningCharacter;
		private bool m_IsNonEndingCharacter;

		public BreakInfo(uint character, bool isNonBeginningCharacter, bool isNonEndingCharacter)
		{
			// Values above 0x10FFFF, the largest Unicode code point, are rejected. A
			// default-constructed struct skips this check and holds code point 0 with both flags
			// false.
			if (character > 0x10FFFF)
			{
				throw new System.ArgumentException("Invalid code point.");
			}

			m_Character = character;
			m_IsNonBeginningCharacter = isNonBeginningCharacter;
			m_IsNonEndingCharacter = isNonEndingCharacter;
		}

		public uint Character
		{
			get { return m_Character; }
		}

		public bool IsNonBeginningCharacter
		{
			get { return m_IsNonBeginningCharacter; }
		}

		public bool IsNonEndingCharacter
		{
			get { return m_IsNonEndingCharacter; }
		}
	}
}
