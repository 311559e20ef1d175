using GameCodeShared;
using Rendering;
using GUIEngine;
using Vector2 = UnityEngine.Vector2;

namespace FrontEnd
{
  /// <summary>
  /// Go back to the previous screen
  /// </summary>
  public class ChallengeBackButton : GUIButtonToUnshowScreen
  {
    // Fields
    public Challenges Owner;
    private Vector2 buttonSize = new Vector2(80.0f, 80.0f);

    // Constructor
    public ChallengeBackButton(Challenges _owner)
      : base()
    {
      Owner = _owner;
    }

    // Methods
    public override void ReleasedHandler(object _sender, ButtonEventArgs _args)
    {
      GUI.PlayOneShot(GUISounds.ButtonBleep);

      // Override next screen going back to before challenges choice, instead going back to the details screen
      if (Owner.Current == Challenges.Category.ChallengeResults)
      {
        // From results, back acts as the launch button and returns to the details screen.
        Owner.LaunchButtonReleasedHander(_sender, _args);
      }
      else if (Owner.Current == Challenges.Category.ChallengeDetails)
      {
        // From details, back goes to the list through Desired instead of leaving the screen.
        Owner.Desired = Challenges.Category.ChallengeList;
      }
      else
      {
        Owner.ApplyMushroomEffects(-1, 0.0f, null, true);
      }
    }
  }

}
