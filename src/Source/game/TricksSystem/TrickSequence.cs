using System.Xml.Serialization;
using GameCodeShared;

/// <summary>
/// Denotes an ordered list of tricks with points and a timer
/// </summary>
/// <remarks>
/// There are various types of sequences, which have different formats stored in XML, as well as runtime functionality.
/// </remarks>
[XmlInclude(typeof(MultiTrickSequence))]
[XmlInclude(typeof(ShuffleStart))]
[XmlInclude(typeof(SingleTrickSequence))]
[XmlInclude(typeof(ShuffleEnd))]
public abstract class TrickSequence
{
	/// <summary>
	/// Types of sequences
	/// </summary>
	public enum SeqType
	{
		Normal,				// Ordinary sequence containing element(s) which grants points for the combo
		ShuffleStart,		// Used only for Shuffle, which "rolls back" any 'normal' sequences after this which don't reach an end sequence
		ShuffleEnd,			// Used only for Shuffle, which denotes a valid sequence
	};
	/// <summary>
	/// Each concrete sequence reports its own kind. XmlSerializer can only read or write a subclass
	/// through this base type if it is named in an XmlInclude above.
	/// </summary>
	public abstract SeqType Type { get; }
	
	protected TrickSequence()
	{
	}
	
	/// <summary>
	/// Points and ExtraTime come from XML attributes, and an absent attribute leaves them at zero.
	/// </summary>
	[XmlAttribute("points")]
	public int Points { get; set; }
	
	[XmlAttribute("extraTime")]
	public float ExtraTime { get; set; }
	
	/// <summary>
	/// Accessor to the element at the specified index
	/// </summary>
	public abstract TrickSequenceElement this[int _index]
	{ get; }
	
	/// <summary>
	/// Total number of steps
	/// </summary>
	public abstract int Count
	{ get; }
}
