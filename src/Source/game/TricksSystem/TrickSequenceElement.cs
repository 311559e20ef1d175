using System.Xml.Serialization;
using GameCodeShared;

/// <summary>
/// Outlining a single 'step' for a trick sequence
/// </summary>
public class TrickSequenceElement
{
	[XmlAttribute("id")]
	public TrickID m_id;
	
	[XmlAttribute("hideIcon")]
	public bool m_hideIcon;
	
	[XmlAttribute("loopsForRepeat")]
	public int m_loopsForRepeat;


	[XmlAttribute("grabLocation")]
	public TricksGrabbableData.GrabLocation m_grabbableLocation;
	[XmlAttribute("timeToGrab")]
	public float m_timeToGrab;
	[XmlAttribute("bonusGold")]
	public uint m_grabbableGoldBonus;
	[XmlAttribute("bonusTime")]
	public float m_grabbableTimeBonus;

	public TrickSequenceElement()
	{
	}
	
	public TricksGrabbableData GetGrabbableData()
	{
		// A step without a grab location has no grabbable part, so callers get null rather than
		// data.
		if (m_grabbableLocation == TricksGrabbableData.GrabLocation.None)
		{
			return null;
		}
		else
		{
			// A new object is built from the stored attributes on every call.
			return new TricksGrabbableData(m_grabbableLocation, m_timeToGrab, m_grabbableGoldBonus, m_grabbableTimeBonus);
		}
	}
}

/// <summary>
/// A special case of a trick sequence element, which outlines identification information for a sequence.
/// Used for books and mastery determination.
/// </summary>
public class TrickSequenceStartElement : TrickSequenceElement
{
	/// <summary>
	/// Start elements always carry the SequenceStart id plus an index, instead of a trick read from
	/// XML.
	/// </summary>
	public TrickSequenceStartElement(int _index)
	{
		m_id = TrickID.SequenceStart;
		m_index = _index;
	}
	
	/// <summary>
	/// Index of the list of trick sequences for the current character archetype
	/// </summary>
	public int m_index;
}
