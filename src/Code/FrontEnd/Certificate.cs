/*
 * Builds a certificate screen that summarises the player's progress: XP toward the next rank,
 * money, the current cat's picture, name and mood, the next rank's unlock, a favourite toy and one
 * rosette per medalled challenge. OnInboundBegin clears the root, adds the back button and calls
 * BuildCertificate. BuildCertificate sizes the background first and stores m_size and the offsets,
 * and every later widget is placed as a fraction of those. ChallengesDone fills the per-instance
 * RosetteType array that the rosette loop then reads. A hidden back button, set when
 * GameController.ForceSaveSoon is true, tells OnInboundEnd to save the game and clear that flag.
 */
using System;
using GameCodeShared;
using Rendering;
using GUIEngine;
using Vector2 = UnityEngine.Vector2;
using Texture2D = UnityEngine.Texture2D;

namespace FrontEnd
{
  public class Certificate : FrontEndScreen
  {
    // Fields

    private const float certAR = 1.5f; // ugh, ugly
    /// <summary>
    /// Cap on rosettes drawn; it sizes RosettePositions, RosetteShuffle and RosetteType, so
    /// ChallengesDone clamps its count to it.
    /// </summary>
    private const int NumRosettes = 100; // up to 100
    /// <summary>
    /// Rosette centres as fractions of the certificate's width (x) and height (y), measured from
    /// its top-left corner. Entries are sorted by x, so RosetteShuffle scatters the order in which
    /// they are filled.
    /// </summary>
    private static Vector2[] RosettePositions = new Vector2[NumRosettes]
    {
      new Vector2 { x = 0.022f, y = 0.867f },
      new Vector2 { x = 0.022f, y = 0.420f },
      new Vector2 { x = 0.025f, y = 0.582f },
      new Vector2 { x = 0.025f, y = 0.366f },
      new Vector2 { x = 0.028f, y = 0.800f },
      new Vector2 { x = 0.031f, y = 0.672f },
      new Vector2 { x = 0.034f, y = 0.512f },
      new Vector2 { x = 0.034f, y = 0.256f },
      new Vector2 { x = 0.042f, y = 0.180f },
      new Vector2 { x = 0.043f, y = 0.306f },
      new Vector2 { x = 0.057f, y = 0.935f },
      new Vector2 { x = 0.061f, y = 0.762f },
      new Vector2 { x = 0.061f, y = 0.712f },
      new Vector2 { x = 0.063f, y = 0.596f },
      new Vector2 { x = 0.070f, y = 0.411f },
      new Vector2 { x = 0.072f, y = 0.825f },
      new Vector2 { x = 0.072f, y = 0.476f },
      new Vector2 { x = 0.073f, y = 0.339f },
      new Vector2 { x = 0.073f, y = 0.209f },
      new Vector2 { x = 0.084f, y = 0.906f },
      new Vector2 { x = 0.087f, y = 0.265f },
      new Vector2 { x = 0.090f, y = 0.157f },
      new Vector2 { x = 0.094f, y = 0.654f },
      new Vector2 { x = 0.103f, y = 0.995f },
      new Vector2 { x = 0.112f, y = 0.333f },
      new Vector2 { x = 0.114f, y = 0.899f },
      new Vector2 { x = 0.117f, y = 0.196f },
      new Vector2 { x = 0.118f, y = 0.331f },
      new Vector2 { x = 0.121f, y = 0.649f },
      new Vector2 { x = 0.121f, y = 0.139f },
      new Vector2 { x = 0.133f, y = 0.254f },
      new Vector2 { x = 0.146f, y = 0.942f },
      new Vector2 { x = 0.149f, y = 0.063f },
      new Vector2 { x = 0.154f, y = 0.200f },
      new Vector2 { x = 0.160f, y = 0.151f },
      new Vector2 { x = 0.167f, y = 0.892f },
      new Vector2 { x = 0.191f, y = 0.110f },
      new Vector2 { x = 0.197f, y = 0.924f },
      new Vector2 { x = 0.226f, y = 0.870f },
      new Vector2 { x = 0.230f, y = 0.135f },
      new Vector2 { x = 0.238f, y = 0.072f },
      new Vector2 { x = 0.257f, y = 0.933f },
      new Vector2 { x = 0.266f, y = 0.874f },
      new Vector2 { x = 0.268f, y = 0.117f },
      new Vector2 { x = 0.290f, y = 0.067f },
      new Vector2 { x = 0.293f, y = 0.933f },
      new Vector2 { x = 0.321f, y = 0.958f },
      new Vector2 { x = 0.344f, y = 0.067f },
      new Vector2 { x = 0.351f, y = 0.926f },
      new Vector2 { x = 0.395f, y = 0.958f },
      new Vector2 { x = 0.432f, y = 0.937f },
      new Vector2 { x = 0.477f, y = 0.960f },
      new Vector2 { x = 0.520f, y = 0.937f },
      new Vector2 { x = 0.565f, y = 0.944f },
      new Vector2 { x = 0.587f, y = 0.962f },
      new Vector2 { x = 0.635f, y = 0.952f },
      new Vector2 { x = 0.686f, y = 0.939f },
      new Vector2 { x = 0.707f, y = 0.965f },
      new Vector2 { x = 0.735f, y = 0.088f },
      new Vector2 { x = 0.741f, y = 0.937f },
      new Vector2 { x = 0.758f, y = 0.885f },
      new Vector2 { x = 0.771f, y = 0.142f },
      new Vector2 { x = 0.773f, y = 0.836f },
      new Vector2 { x = 0.776f, y = 0.072f },
      new Vector2 { x = 0.800f, y = 0.933f },
      new Vector2 { x = 0.818f, y = 0.112f },
      new Vector2 { x = 0.822f, y = 0.867f },
      new Vector2 { x = 0.842f, y = 0.944f },
      new Vector2 { x = 0.864f, y = 0.890f },
      new Vector2 { x = 0.864f, y = 0.074f },
      new Vector2 { x = 0.868f, y = 0.144f },
      new Vector2 { x = 0.888f, y = 0.838f },
      new Vector2 { x = 0.891f, y = 0.207f },
      new Vector2 { x = 0.900f, y = 0.378f },
      new Vector2 { x = 0.901f, y = 0.935f },
      new Vector2 { x = 0.903f, y = 0.292f },
      new Vector2 { x = 0.906f, y = 0.146f },
      new Vector2 { x = 0.910f, y = 0.890f },
      new Vector2 { x = 0.910f, y = 0.804f },
      new Vector2 { x = 0.916f, y = 0.047f },
      new Vector2 { x = 0.922f, y = 0.461f },
      new Vector2 { x = 0.930f, y = 0.744f },
      new Vector2 { x = 0.933f, y = 0.919f },
      new Vector2 { x = 0.933f, y = 0.845f },
      new Vector2 { x = 0.937f, y = 0.240f },
      new Vector2 { x = 0.949f, y = 0.364f },
      new Vector2 { x = 0.949f, y = 0.090f },
      new Vector2 { x = 0.951f, y = 0.555f },
      new Vector2 { x = 0.954f, y = 0.688f },
      new Vector2 { x = 0.955f, y = 0.798f },
      new Vector2 { x = 0.957f, y = 0.137f },
      new Vector2 { x = 0.958f, y = 0.294f },
      new Vector2 { x = 0.961f, y = 0.892f },
      new Vector2 { x = 0.966f, y = 0.622f },
      new Vector2 { x = 0.966f, y = 0.508f },
      new Vector2 { x = 0.966f, y = 0.425f },
      new Vector2 { x = 0.967f, y = 0.231f },
      new Vector2 { x = 0.970f, y = 0.953f },
      new Vector2 { x = 0.975f, y = 0.757f },
      new Vector2 { x = 0.982f, y = 0.838f }
    };
    /// <summary>
    /// Added to every rosette position before scaling, so changing it moves all rosettes together;
    /// it starts at zero.
    /// </summary>
    private static Vector2 RosetteOffset = new Vector2();
    /// <summary>
    /// Permutation of 0..99 built by the static constructor; the i-th earned rosette goes to
    /// RosettePositions[RosetteShuffle[i]].
    /// </summary>
    private static int[] RosetteShuffle = new int[100];
    /// <summary>
    /// A rosette's height is this fraction of the certificate height, for example 0.13 × 600 = 78
    /// px on a 600 px tall certificate.
    /// </summary>
    private static float RosetteSize = 0.13f; // scalar, relative to image height
    /// <summary>
    /// Per rosette slot, an index into the bronze/silver/gold texture array (0, 1, 2), written by
    /// ChallengesDone in the same order the rosettes are drawn.
    /// </summary>
    private int[] RosetteType;
    /// <summary>
    /// Kept as a field because the popup's loading action runs later and launches the mini game for
    /// this toy.
    /// </summary>
    private UnlockableItemID FaveToy;

    /// <summary>
    /// Read back from the background image after fitting, so all later layout scales with the
    /// actual certificate size.
    /// </summary>
    Vector2 m_size; // Size of certificate within the container
    /// <summary>
    /// Half the spare space around the certificate, so adding it to a fraction of m_size gives a
    /// position on the certificate itself.
    /// </summary>
    float m_certOffx; // Offset of certificate within the container
    float m_certOffy;


    // Constructor

    public Certificate(string _name) : base(_name)
    {
      // Allocated per instance at full capacity so ChallengesDone can write slots without
      // resizing.
      RosetteType = new int[NumRosettes];
    }

    /// <summary>
    /// Runs once per type, so every certificate shares the same fixed, repeatable scatter of
    /// rosette positions.
    /// </summary>
    static Certificate()
    {
      // Start from the identity order 0, 1, ..., 99.
      for (int i = 0; i < NumRosettes; ++i)
      {
        RosetteShuffle[i] = i;
      }
      // Swapping pairs keeps the array a permutation. Each i is swapped with i*7 mod 100: i=1
      // swaps with 7, i=15 with 5 (105 mod 100), and i=0 swaps with itself.
      for (int i = 0; i < NumRosettes; ++i)
      {
        int j = i * 7 % NumRosettes;
        int temp = RosetteShuffle[i];
        RosetteShuffle[i] = RosetteShuffle[j];
        RosetteShuffle[j] = temp;
      }
    }


    // Methods

    public override void Init()
    {
      // Nothing extra to set up here; the widgets are rebuilt on every inbound transition instead.
      base.Init();
    }

    /// <summary>
    /// Runs on each arrival at the screen, so the layout always reflects the current game state.
    /// </summary>
    public override void OnInboundBegin()
    {
      // Clear the root container in which the background and buttons live
      Root.Clear();

      // Add back button
      BackButton = new CertificateBackButton(this);
      // Offset horizontally by the default border fraction of the GUI width so the button sits
      // inside the screen edge.
      Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0.0f));

      // Hide if re-doing certificate after toy game
      if (GameController.ForceSaveSoon)
      {
        // The hidden state doubles as a signal that OnInboundEnd reads once the transition
        // finishes.
        BackButton.Visible = false;
      }

      // Build the certificate
      BuildCertificate();

      // Base class
      base.OnInboundBegin();
    }

    /// <summary>
    /// Runs after the inbound transition has completed.
    /// </summary>
    public override void OnInboundEnd()
    {
      // Only the visit that hid the button in OnInboundBegin gets here with it invisible, so the
      // save happens once per forced visit.
      if (!BackButton.Visible)
      {
        // This is the certificate revealed after a mini game, save the game state so far revealed
        GameState.Save();
        // Cleared after saving so the next visit shows the back button and does not save again.
        GameController.ForceSaveSoon = false;

        // Restore the back button
        BackButton.Visible = true;
      }

      // Base class
      base.OnInboundEnd();
    }

    /// <summary>
    ///  Add image and legend and whatnot
    /// </summary>
    private void BuildCertificate()
    {
      // The main image
      Root.TextPadding = Vector2.zero;
      // The background goes first because its fitted size drives every offset below.
      GUIImage image = new GUIImage(ResTexture2D.Get("GUI_CertificateBackground"));
      // The fit is bounded by 92.5% of the root in each direction, leaving a margin around the
      // certificate, and also takes certAR.
      image.AFit(Root.Size.x * 0.925f, Root.Size.y * 0.925f, certAR);
      // Stored in fields because BuildToyPopup also sizes itself from m_size.
      m_size = image.Size;
      // Centring offsets, for example a 900×600 certificate in a 1000×800 root gives m_certOffx =
      // 50 and m_certOffy = 100.
      m_certOffx = (Root.Size.x - m_size.x) * 0.5f;
      m_certOffy = (Root.Size.y - m_size.y) * 0.5f;
      Root.Layout.Add(image, GUILocation.Centre);
      // Given a low sort key so it orders before widgets with higher keys and stays behind the
      // decorations.
      image.SortKey = -10;

      // Kmals logo
      GUIImage kmals = new GUIImage(ResTexture2D.Get("KmalsLogo"));
      // Height is 16% of the certificate, placed 5% of the certificate height below its top edge.
      kmals.AHeight = m_size.y * 0.16f;
      Root.Layout.Add(kmals, GUILocation.Top, new Vector2(0, m_certOffy + m_size.y * 0.05f));
      
      // XP/Bank Progress bar (both bars added as one for the same size)
      float xpbarsize = 0.5f;
      // Bar length and thickness as fractions of certificate width and height.
      float xpbarthickness = 0.04f;
      // Left inset that centres a bar half the certificate wide, for example (1000 - 0.5×900)/2 =
      // 275 px.
      float xpbarleft = (Root.Size.x - xpbarsize * m_size.x) * 0.5f;
      // Uses a span 1.1 times the bar's length, so the money block and the XP text sit a little
      // outside the bar's ends.
      float miscblockright = (Root.Size.x - xpbarsize * 1.1f  * m_size.x) * 0.5f;
      // The light bar is the full-length track; the dark bar drawn later over the same spot shows
      // progress.
      GUIImage xpbarlight = new GUIImage(ResTexture2D.Get("GUI_CertificateBarLight"));
      xpbarlight.ASize = new Vector2(m_size.x * xpbarsize, m_size.y * xpbarthickness);
      Root.Layout.Add(xpbarlight, GUILocation.CentreLeft, new Vector2(xpbarleft, 0.0f));

      // "Next medal" Bank needed text
      GUIText nextRankText = new GUIText(GUIFonts.Small, GUI.Local("GUI_CERTIFICATE_NEXT_RANK"));
      // The same colour is reused for the rank counter at the end of this method.
      nextRankText.Colour = GUIColour.RGB(154, 203, 208);
      nextRankText.ShadowColour = GUIColour.Black;
      // Sits 5% of the certificate height above the centre line, above the bar.
      Root.Layout.Add(nextRankText, GUILocation.Centre, new Vector2(0.0f, -m_size.y * 0.05f));

      GUIImage coinsImage = new GUIImage(ResTexture2D.Get("GUI_Coins"));
      coinsImage.ASize = new Vector2(m_size.y * 0.08f, m_size.y * 0.08f);

      // Grouping block
      GUIContainer miscBlock = new GUIContainer();
      miscBlock.TextPadding = Vector2.zero;
      miscBlock.Layout.Begin();
      miscBlock.Layout.Add(coinsImage, GUILocation.CentreLeft);
      GUIText bankText = new GUIText(GUIFonts.Medium, GameState.Money.ToString());
      bankText.Colour = GUIColour.RGB(230, 178, 40);
      bankText.DropShadow = false;
      miscBlock.Layout.Add(bankText, GUILocation.CentreRight);
      miscBlock.Layout.End();

      // Negative x insets from the right edge, mirroring the XP text placed at the same height on
      // the left.
      Root.Layout.Add(miscBlock, GUILocation.CentreRight, new Vector2(-miscblockright, m_size.y * 0.08f));

      // Get the XP for later on
      uint xp = GameState.XP;

      // XP
      GUIText xpText = new GUIText(GUIFonts.Medium, GUI.Local("GUI_CERTIFICATE_XP") + " " + xp.ToString());
      xpText.Colour = GUIColour.RGB(12, 131, 135);
      xpText.DropShadow = false;
      Root.Layout.Add(xpText, GUILocation.CentreLeft, new Vector2(miscblockright, m_size.y * 0.08f));

      // XP - draw only  within the thresholds     
      uint xpThreshMin;
      uint xpThreshMax;
      bool gotXpt = GameCodeShared.XPManager.GetXPThresholds(out xpThreshMin, out xpThreshMax);
      // Drawn only when thresholds exist, XP lies inside them and the span is non-zero. The xp >=
      // min test also keeps the unsigned subtraction below from wrapping.
      if (gotXpt && xp >= xpThreshMin && xp <= xpThreshMax && (xpThreshMax - xpThreshMin > 0))
      {
        // Progress fraction within the rank, for example min 100, max 300 and xp 200 gives 100/200
        // = 0.5.
        float xpRemainingInRank = (float)(xp - xpThreshMin);
        float xpNeededForNextRank = (float)(xpThreshMax - xpThreshMin);
        float xpPercent = xpRemainingInRank / xpNeededForNextRank;
        // Fractions of 1% or less draw no dark bar at all.
        if (xpPercent > 0.01f)
        {
          // Add the dark bar
          GUIImage xpbardark = new GUIImage(ResTexture2D.Get("GUI_CertificateBarDark"));
          // Same left edge and thickness as the light bar, with its length scaled by the fraction:
          // 0.5 × 0.5 × 900 = 225 px in the example above.
          xpbardark.ASize = new Vector2(m_size.x * xpbarsize * xpRemainingInRank / xpNeededForNextRank, m_size.y * xpbarthickness);
          Root.Layout.Add(xpbardark, GUILocation.CentreLeft, new Vector2(xpbarleft, 0.0f));
        }
      }
      else
      {
        // We are maxed out so hide the progress bar
        xpbarlight.Visible = false;
        // Any failed condition above lands here, including the case where thresholds were not
        // returned.
        nextRankText.Visible = false;
      }

      // Reused as the placement offset for the cat picture and then for each rosette.
      Vector2 decalBorders;

      // Rank medal
      CatID? rankMedalCat;
      UnlockableItemID? rankMedalItem;
      // Looks up what unlocks at the rank after the current one; a cat unlock takes precedence
      // over an item unlock.
      GameCodeShared.UnlockManager.GetUnlocksForRank(GameCodeShared.XPManager.CurrentRank + 1, out rankMedalCat, out rankMedalItem);
      if (rankMedalCat != null)
      {
        // Cat badges load from "GUI_" plus the cat ID; resImage substitutes an empty texture if
        // the load throws.
        GUIImage badge = resImage("GUI_" + rankMedalCat.ToString());
        float badgeHeight = m_size.y * 0.18f;
        badge.ASize = new Vector2(badgeHeight * 0.74285716f, badgeHeight); // 130/175
        // Tinted with black scaled by 0.5 so it reads as something not yet earned.
        badge.Colour = GUIColour.Black * 0.5f;
        Root.Layout.Add(badge, GUILocation.CentreRight, new Vector2(-(m_certOffx + m_size.x * 0.09f), -m_size.y * 0.01f));
      }
      else if (rankMedalItem != null)
      {
        // Environment unlocks share one map picture, chosen by resName.
        GUIImage badge = resImage(resName(rankMedalItem.Value));
        float badgeHeight = m_size.y * 0.18f;
        badge.ASize = new Vector2(badgeHeight, badgeHeight);
        badge.Colour = GUIColour.Black * 0.5f;
        // Item badges are square and sit slightly further right than cat badges, with no vertical
        // nudge.
        Root.Layout.Add(badge, GUILocation.CentreRight, new Vector2(-(m_certOffx + m_size.x * 0.08f), -m_size.y * 0.0f));
      }

      // The cat
      GUIImage catImage = CatImage();
      if (catImage != null)
      {
        // The x offset adds a fraction of the certificate height, not its width, to the left
        // margin; the negative y lifts the picture above the bottom margin.
        decalBorders = new Vector2(m_certOffx + m_size.y * 0.16f, -(m_certOffy + m_size.y * 0.11f));
        float size = m_size.y * 0.25f;
        catImage.ASize = new Vector2(size * 0.74285716f, size);
        Root.Layout.Add(catImage, GUILocation.BottomLeft, decalBorders);
      }

      // Cat legend/name
      bool isName;
      string catLegend = CatLegend(out isName);
      // An empty legend, meaning no current cat, skips the name block entirely.
      if (catLegend != string.Empty)
      {
        GUIText text;
        Vector2 legendSize = SpriteBatchExtensions.MeasureString(GUIFonts.Large, catLegend);
        // Measured in the large font; if that would take more than 44% of the certificate width
        // the small font is used, so it fits the dialog's 45% wrap width.
        if (legendSize.x > m_size.x * 0.44f)
        {
          text = new GUIText(GUIFonts.Small, catLegend);
        }
        else
        {
          text = new GUIText(GUIFonts.Large, catLegend);
        }
        GUIDialog catNameDialog = new GUIDialog();
        catNameDialog.MaxTextWidth = m_size.x * 0.45f;
        catNameDialog.TextPadding = Vector2.zero;
        catNameDialog.Legend = text;
        catNameDialog.Legend.Colour = GUIColour.RGB(225, 176, 57);
        catNameDialog.Legend.ShadowColour = GUIColour.Black;
        Root.Layout.Add(catNameDialog, GUILocation.Bottom, new Vector2(0, -(m_certOffy + m_size.y * 0.22f)));
      }
      // Mood is placed between the cat name, at 22% above the bottom, and the bottom edge, at 13%.
      string catMood = CubMood();
      if (catMood != string.Empty)
      {
        GUIText catMoodText = new GUIText(GUIFonts.Large, catMood);
        catMoodText.Colour = GUIColour.RGB(143, 117, 30);
        Root.Layout.Add(catMoodText, GUILocation.Bottom, new Vector2(0, -(m_certOffy + m_size.y * 0.13f)));

      }

      // The favourite toy
      FaveToy = FavouriteToy();
      // Unlockable_None means no toy has been played with, so no button is added.
      if (FaveToy != UnlockableItemID.Unlockable_None)
      {
        Vector2 buttonSize = new Vector2(m_size.y * 0.23f, m_size.y * 0.23f);
        // The icon and the button get the same square size so the whole icon is the hit area.
        GUIButton toyButton = new GUIButton(new GUIImage(ResTexture2D.Get("GUI_" + FaveToy.ToString())) { ASize = buttonSize });
        toyButton.ASize = buttonSize;
        // Pressing the toy leads either to the upsell screen or to the play-now popup.
        toyButton.ButtonReleased += ToyButtonReleasedHandler;
        Root.Layout.Add(toyButton, GUILocation.BottomRight, new Vector2(-(m_certOffx + m_size.y * 0.125f), -(m_certOffy + m_size.y * 0.125f)));
        // A looping grow-and-shrink effect draws attention to the toy button; it is started
        // immediately with Show.
        MushroomEffect growShrink = new MushroomEffect(new Vector2(0.25f, 0.25f), Vector2.one, new Vector2(0.4f, 0.4f));
        growShrink.SetKeyAlphas(growShrink.KeySubPhases);
        growShrink.SetTransitionDurations(0.3f);
        growShrink.SetDelays(0.2f);
        toyButton.AddEffect(growShrink);
        growShrink.Show();
      }

      // The conqueror title
      string currTitle = XPManager.CurrentTitle;
      Vector2 titleSize = SpriteBatchExtensions.MeasureString(GUIFonts.VeryLarge, currTitle);
      GUIText titleText;
      // Same fitting rule as the cat legend: titles wider than 60% of the certificate in the very
      // large font drop to the medium font.
      if (titleSize.x > m_size.x * 0.6f)
      {
        titleText = new GUIText(GUIFonts.Medium, currTitle);
      }
      else
      {
        titleText = new GUIText(GUIFonts.VeryLarge, currTitle);
      }
      titleText.Colour = GUIColour.RGB(153, 172, 5);
      titleText.ShadowColour = GUIColour.Black;
      // The title sits 20% of the certificate height above the centre.
      Root.Layout.Add(titleText, GUILocation.Centre, new Vector2(0, -m_size.y * 0.20f));

      // Add the medals
      Texture2D[] rosetteTypes = new Texture2D[3];
      // Order must match the indices ChallengesDone writes: 0 bronze, 1 silver, 2 gold.
      rosetteTypes[0] = ResTexture2D.Get("GUI_CertificateAward_Bronze");
      rosetteTypes[1] = ResTexture2D.Get("GUI_CertificateAward_Silver");
      rosetteTypes[2] = ResTexture2D.Get("GUI_CertificateAward_Gold");
      // Also fills RosetteType, so it must run before the loop reads that array.
      int challengesDone = ChallengesDone();
      for (int i = 0; i < challengesDone; ++i)
      {
        // Slot i's texture and position come from parallel tables: RosetteType[i] and
        // RosetteShuffle[i].
        GUIImage rosette = new GUIImage(rosetteTypes[RosetteType[i]]);
        rosette.AHeight = m_size.y * RosetteSize;
        int pos = RosetteShuffle[i];
        // Subtracting half the rosette's size centres it on the stored point. For example a point
        // at (0.5, 0.5) on a 900×600 certificate at offset (50, 100), with a 78×78 rosette, gives
        // (50 - 39 + 450, 100 - 39 + 300) = (461, 361).
        decalBorders = new Vector2(m_certOffx - rosette.Size.x * 0.5f + (RosetteOffset.x + RosettePositions[pos].x) * m_size.x, m_certOffy - rosette.Size.y * 0.5f + (RosetteOffset.y + RosettePositions[pos].y) * m_size.y);
        Root.Layout.Add(rosette, GUILocation.TopLeft, decalBorders);
      }

      // Rank (/20)
      uint roof = (uint)XPManager.MaxRankIndex + 1;
      uint myrank = XPManager.CurrentRank;
      GUIText rankt = new GUIText(GUIFonts.Small, myrank.ToString() + "/" + roof.ToString());
      rankt.Colour = GUIColour.RGB(154, 203, 208);
      rankt.ShadowColour = GUIColour.Black;
      // Centred on a point 13.5% across the certificate by subtracting half the text width, nudged
      // 0.6% of the height down.
      Root.Layout.Add(rankt, GUILocation.CentreLeft, new Vector2(m_certOffx + m_size.x * 0.135f - rankt.Size.x * 0.5f, m_size.y * 0.006f));
    }

    /// <summary>
    /// Any exception from the load is swallowed and replaced by the "GUI_Empty" texture, so a
    /// missing badge picture leaves a blank image instead of stopping the build.
    /// </summary>
    private GUIImage resImage(string _resName)
    {
      Texture2D image;
      try
      {
        image = ResTexture2D.Get(_resName);
      }
      catch
      {
        image = ResTexture2D.Get("GUI_Empty");
      }
      return new GUIImage(image);

    }

    /// <summary>
    /// Relies on the environment IDs lying in one contiguous enum range from Environment_Beach to
    /// Environment_MountainLake; anything in that range gets the shared map picture.
    /// </summary>
    private string resName(UnlockableItemID _item)
    {
      if (_item >= UnlockableItemID.Environment_Beach && _item <= UnlockableItemID.Environment_MountainLake)
      {
        return "GUI_MapForCertificate";
      }
      return "GUI_" + _item.ToString();
    }

    /// <param name="isName">True if the string should be an actual name, false if its a breed description to be localised later</param>
    private string CatLegend(out bool isName)
    {
      // An empty result, returned when there is no current cat, tells BuildCertificate to skip the
      // legend.
      string result = string.Empty;
      isName = false;
      CatStateStore currCat = GameCodeShared.GameState.Cat;
      if (currCat != null)
      {
        // See if we have the card and what its name is
        if (GameState.UnlockedCats.ContainsKey(currCat.Breed) && GameState.UnlockedCats[currCat.Breed].Name != null)
        {
          isName = true;
          result = GameState.UnlockedCats[currCat.Breed].Name;
        }
        else
        {
          // The key is built from the lower-cased breed, for example a breed named Tabby would use
          // "Animal_tabby_Name".
          string animalBreedString = "Animal_" + currCat.Breed.ToString().ToLower() + "_Name";
          result = GUI.Local(animalBreedString);
        }
      }
      return result;
    }

    private GUIImage CatImage()
    {
      CatStateStore currCat = GameCodeShared.GameState.Cat;
      if (currCat != null)
      {
        // Breed pictures are looked up as "GUI_" plus the breed ID.
        string resourceName = "GUI_" + currCat.Breed.ToString();
        Texture2D catImage = ResTexture2D.Get(resourceName);
        return new GUIImage(catImage);
      }
      return null;
    }

    private int ChallengesDone()
    {
      int result = 0;

      // Walks every challenge ID in enum order from Tricks_Tutorial_Jump to PhotoCat_Vacation,
      // which also fixes the order rosettes are placed in.
      for (ChallengeID toTest = ChallengeID.Tricks_Tutorial_Jump; toTest <= ChallengeID.PhotoCat_Vacation; ++toTest)
      {
        if (GameState.UnlockedChallenges.ContainsKey(toTest))
        {
          // Unlocked challenges whose best medal is none of bronze, silver or gold add no rosette.
          ChallengeHistory.Medal champ = GameState.UnlockedChallenges[toTest].BestMedal;
          if (champ == ChallengeHistory.Medal.Bronze)
          {
            RosetteType[result] = 0;
            ++result;
          }
          else if (champ == ChallengeHistory.Medal.Silver)
          {
            RosetteType[result] = 1;
            ++result;
          }
          else if (champ == ChallengeHistory.Medal.Gold)
          {
            RosetteType[result] = 2;
            ++result;
          }
        }
      }

      // The returned count is capped at NumRosettes, for example 120 medals would show 100
      // rosettes.
      return result > NumRosettes ? NumRosettes : result;
    }

    private string CubMood()
    {
      // Default when there is no cat, its strongest desire is not active, or that desire has no
      // case below.
      string result = GUI.Local("GUI_CERTIFICATE_HAPPY");
      CatStateStore currCat = GameState.Cat;
      if (currCat != null)
      {
        CatDesireID greatest = currCat.GetGreatestDesire();
        // The strongest desire only changes the mood when the cat actually has it.
        if (currCat.HasDesire(greatest))
        {
          switch (greatest)
          {
            case CatDesireID.Thirst:
              result = GUI.Local("GUI_CERTIFICATE_THIRSTY");
              break;
            case CatDesireID.Hunger:
              result = GUI.Local("GUI_CERTIFICATE_HUNGRY");
              break;
            case CatDesireID.Affection:
              result = GUI.Local("GUI_CERTIFICATE_LONELY");
              break;
            case CatDesireID.Playfulness:
              result = GUI.Local("GUI_CERTIFICATE_PLAYFUL");
              break;
            case CatDesireID.Dirtiness:
              result = GUI.Local("GUI_CERTIFICATE_DIRTY");
              break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the toy which has the lucky dusty paws !!
    /// </summary>
    private UnlockableItemID FavouriteToy()
    {
      // Stays Unlockable_None unless some unlocked toy has a play count above zero.
      UnlockableItemID fave = UnlockableItemID.Unlockable_None;
      uint maxPlayTimes = 0;
      // Scans four contiguous enum ranges of toys in turn. Strict > means the first toy found
      // keeps a tie, so with play counts 5, 7 and 7 the first 7 wins.
      for (UnlockableItemID possFave = UnlockableItemID.SmallBall_BaseballRWB; possFave <= UnlockableItemID.SmallBall_Wooden; ++possFave)
      {
        if (GameState.UnlockedItems.ContainsKey(possFave))
        {
          uint prospective = GameState.UnlockedItems[possFave].PlayCount;
          if (prospective > maxPlayTimes)
          {
            maxPlayTimes = prospective;
            fave = possFave;
          }
        }
      }
      for (UnlockableItemID possFave = UnlockableItemID.LargeBall_Basket; possFave <= UnlockableItemID.LargeBall_Snowball; ++possFave)
      {
        if (GameState.UnlockedItems.ContainsKey(possFave))
        {
          uint prospective = GameState.UnlockedItems[possFave].PlayCount;
          if (prospective > maxPlayTimes)
          {
            maxPlayTimes = prospective;
            fave = possFave;
          }
        }
      }
      for (UnlockableItemID possFave = UnlockableItemID.FlyingDisc_HooplaRing; possFave <= UnlockableItemID.FlyingDisc_Wheel; ++possFave)
      {
        if (GameState.UnlockedItems.ContainsKey(possFave))
        {
          uint prospective = GameState.UnlockedItems[possFave].PlayCount;
          if (prospective > maxPlayTimes)
          {
            maxPlayTimes = prospective;
            fave = possFave;
          }
        }
      }
      for (UnlockableItemID possFave = UnlockableItemID.Skipping_Basic; possFave <= UnlockableItemID.Skipping_Tech; ++possFave)
      {
        if (GameState.UnlockedItems.ContainsKey(possFave))
        {
          uint prospective = GameState.UnlockedItems[possFave].PlayCount;
          if (prospective > maxPlayTimes)
          {
            maxPlayTimes = prospective;
            fave = possFave;
          }
        }
      }
      return fave;
    }

    /// <summary>
    /// Toy button actions
    /// </summary>
    void ToyButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
    {
      // Same rule as the back button: once the trial game is done, the upsell replaces the screen
      // stack instead of offering play.
      if (Upsell.TrialGameDone)
      {
        // Play all minigames upsell behind the popup
        GUI.UpsellScreen.WithExitGameButton = true;
        ScreenManager.ShowScreenAsRoot(GUI.UpsellScreen);
      }
      else
      {
        GUI.ShowPopup(BuildToyPopup());
      }
    }

    private GUIContainer BuildToyPopup()
    {
      // This value is not used in the lines that follow.
      Vector2 backgroundSize = Root.ASize;
      GUIContainer result = new GUIContainer();
      
      GUIDialog text = new GUIDialog();
      text.MaxTextWidth = m_size.x * 0.6f;
      text.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_CERTIFICATE_PLAY_WITH_FAVOURITE_TOY_QUESTION"));
      text.Legend.Colour = GUIColour.YellowGreen;
      StandardButton no = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_Cross")));
      // "No" just closes the popup. It is also registered as the popup's back action, so backing
      // out behaves like pressing the cross.
      no.ButtonReleased += new GUIButton.ButtonEventHandler(delegate(object _s, GUIButton.ButtonEventArgs _args) { ScreenManager.UnshowScreen(); } );
      GUI.DeclarePopupBackButton(no);
      StandardButton yes = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_icon_tick")));
      // "Yes" hands ToyLoadingAction to the loading screen with the mini game screen as the
      // destination, so FaveToy is read only when loading starts.
      yes.ButtonReleased += new GUIButton.ButtonEventHandler(delegate(object _s, GUIButton.ButtonEventArgs _args) { GUI.LoadingScreen.Go(ToyLoadingAction, GUI.MiniGameScreen, true); } );

      // Padding inside the popup scales with the certificate so the popup matches its size.
      result.Layout.ABorder = new Vector2(m_size.x * 0.075f, m_size.y * 0.1f);
      result.Layout.Begin();
      result.Layout.Add(text, GUILocation.Top);
      result.Layout.Add(yes, GUILocation.BottomRight);
      result.Layout.Add(no, GUILocation.BottomLeft);
      result.Layout.End();

      // Framed background, using the two numeric frame arguments given.
      result.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12.0f, 16.0f);

      return result;
    }

    private void ToyLoadingAction()
    {
      // Uses the toy stored when the certificate was last built.
      GameController.LaunchMiniGame(FaveToy);
    }

    /// <summary>
    /// Immediately return to the world
    /// </summary>
    private class CertificateBackButton : GUIButtonToUnshowScreen
    {
      /// <summary>
      /// Kept so the handler can reach the owning screen's ScreenManager.
      /// </summary>
      public Certificate Owner;

      public CertificateBackButton(Certificate _owner)
        : base()
      {
        Owner = _owner;
      }

      public override void ReleasedHandler(object _sender, ButtonEventArgs _args)
      {
        // The sound plays before either path is taken.
        GUI.PlayOneShot(GUISounds.ButtonBack);
        // Are we back at the game already ???
        if (Upsell.TrialGameDone)
        {
          // Play all minigames upsell behind the popup
          GUI.UpsellScreen.WithExitGameButton = true;
          // After the trial game, going back shows the upsell as the new root instead of returning
          // to the previous screen.
          Owner.ScreenManager.ShowScreenAsRoot(GUI.UpsellScreen);
        }
        else
        {
          // Otherwise pops this screen and returns to whatever was beneath it.
          Owner.ScreenManager.UnshowScreen();
        }
      }
    }

  }
}
