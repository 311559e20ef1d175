/*
 * Shows the place-selection map and lets the player pick an unlocked home environment. Init fits
 * the background to the screen's aspect ratio and rescales the piece and hotspot tables, which are
 * written in 800x480 units, into screen pixels. OnInboundBegin refreshes which places are unlocked
 * and puts the "you are here" marker on the current home. HandleInput hit-tests touches against
 * hotspots. Holding a touch shows the place's name, and releasing it picks the place, animates the
 * marker and sets GoTime. One second later Update either goes straight back to Home or loads the
 * new environment through the loading screen.
 */
namespace FrontEnd
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The place-selection map screen
    /// </summary>
    public class Map : FrontEnd.FrontEndScreen
    {
        /// <summary>
        /// NumMapPlaces sizes every per-place array. NumMapHotspots is larger because some places
        /// have extra touch areas.
        /// </summary>
        private const int NumMapPlaces = 6;
        private const int NumMapHotspots = 9;
        
        /// <summary>
        /// Screen-pixel copies of MapPieces800x480, filled in by Init.
        /// </summary>
        private Map.MapPiece[] MapPieces = new Map.MapPiece[NumMapPlaces];
        private GUIEngine.GUIContainer MapFrame;
        /// <summary>
        /// Screen-pixel copies of MapHotspots800x480, filled in by Init.
        /// </summary>
        private Map.MapHotspot[] MapHotspots = new Map.MapHotspot[NumMapHotspots];
        
        private GUIEngine.GUIContainer PlaceLabel;
        /// <summary>
        /// touchPlace is the place under the finger on the previous input event, or -1.
        /// touchPlaceCount counts the consecutive events that stayed on that place, and is used to
        /// delay the name label.
        /// </summary>
        private int touchPlace;
        private int touchPlaceCount;

        /// <summary>
        /// ChosenPlace is an index into MapPieces. GoTime is the ElapsedTime at which Update acts
        /// on the choice; -1 means nothing is pending.
        /// </summary>
        private int ChosenPlace;
        private float GoTime;

        private GUIEngine.GUIContainer YouAreHere;

        public Map(string _name) : base(_name)
        {
        }

        /// <summary>
        /// Place layout in the 800x480 reference space: x and y are the top-left corner (an omitted
        /// y is 0), and w and h are the size. The order of entries sets the place indices used
        /// everywhere else.
        /// </summary>
        private static Map.MapPiece[] MapPieces800x480 = new Map.MapPiece[NumMapPlaces]
            {
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_Beach, x = 51, y = 239, w = 445, h = 241 },
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_CherryBlossom, x = 41, w = 289, h = 192 },
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_Glacier, x = 271, w = 217, h = 236 },
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_Glade, x = 338, y = 131, w = 397, h = 349 },
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_Jungle, x = 50, y = 126, w = 301, h = 198 },
                new Map.MapPiece() { id = GameCodeShared.UnlockableItemID.Environment_MountainLake, x = 465, w = 271, h = 344 },
            };

        /// <summary>
        /// Each hotspot's x and y are its centre, relative to its piece's top-left corner, and
        /// width and height are its full size. The first six hotspots have piece equal to their own
        /// index (the first leaves piece at 0). Here and ChosenPlace rely on this when they index
        /// MapHotspots with a place index to position the marker. The last three add extra touch
        /// areas for pieces 3, 3 and 5.
        /// </summary>
        private static Map.MapHotspot[] MapHotspots800x480 = new Map.MapHotspot[NumMapHotspots]
            {
                new Map.MapHotspot() { x = 200, y = 140, width = 280, height = 148 },
                new Map.MapHotspot() { piece = 1, x = 163, y = 88, width = 180, height = 120 },
                new Map.MapHotspot() { piece = 2, x = 115, y = 88, width = 120, height = 140 },
                new Map.MapHotspot() { piece = 3, x = 179, y = 144, width = 100, height = 100 },
                new Map.MapHotspot() { piece = 4, x = 160, y = 90, width = 180, height = 104 },
                new Map.MapHotspot() { piece = 5, x = 124, y = 100, width = 180, height = 130 },
                new Map.MapHotspot() { piece = 3, x = 197, y = 214, width = 140, height = 180 },
                new Map.MapHotspot() { piece = 3, x = 140, y = 110, width = 140, height = 120 },
                new Map.MapHotspot() { piece = 5, x = 185, y = 140, width = 128, height = 190 }
            };

        private string[] PlaceName = new string[NumMapPlaces];

        private bool[] PlaceUnlocked = new bool[NumMapPlaces];

        private GUIEngine.GUIImage[] PlaceImage = new GUIEngine.GUIImage[NumMapPlaces];

        public override void Init()
        {
            base.Init();

            // Map background
            GUIEngine.GUIImage mapImage = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_MapBackground"));
            // 5/3 is the aspect ratio of the 800x480 reference map.
            float mapAspect = 5.0f/3.0f;
            float screenAspect = GUI.Bounds.Width/GUI.Bounds.Height;
            // A screen wider than the map stretches the image over the whole screen. Otherwise the
            // map is fitted to the width and letterboxed with filler strips above and below.
            if(screenAspect > mapAspect)
            {
                mapImage.ASize = new UnityEngine.Vector2(GUI.Bounds.Width, GUI.Bounds.Height);
                this.Root.Add(mapImage, UnityEngine.Vector2.zero);
                mapImage.SortKey = -10;
            }
            else
            {
                float w = GUI.Bounds.Width;
                // Example for an 800x600 screen: h is 480, b is 60 and a is 60. For 800x601, b is
                // (int)60.5, which is 60, and a is 61, so the odd pixel goes to the top strip.
                float h = (int)((w / mapAspect) + 0.001);
                float b = (int)((GUI.Bounds.Height - h) * 0.5f);
                float a = GUI.Bounds.Height - h - b;
                mapImage.ASize = new UnityEngine.Vector2(w, h);
                this.Root.Add(mapImage, new UnityEngine.Vector2(0, a));
                mapImage.SortKey = -10;
                if (a > 0.0f)
                {
                    GUIEngine.GUIImage top = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_MapBackgroundVextra"));
                    top.ASize = new UnityEngine.Vector2(w, a);
                    this.Root.Add(top, UnityEngine.Vector2.zero);
                    top.SortKey = -10;
                }
                if (b > 0.0f)
                {
                    GUIEngine.GUIImage top = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_MapBackgroundVextra"));
                    top.ASize = new UnityEngine.Vector2(w, b);
                    this.Root.Add(top, new UnityEngine.Vector2(0, h + a));
                    top.SortKey = -10;
                }
            }

            // scale converts 800x480 coordinates to the drawn image size. offset is the image's
            // top-left corner, which is (0, a) when letterboxed.
            UnityEngine.Vector2 scale = new UnityEngine.Vector2(mapImage.Size.x / 800.0f, mapImage.Size.y / 480.0f);
            UnityEngine.Vector2 offset = mapImage.Position;

            // Back button
            BackButton = new GUIButtonToUnshowScreen();
            Root.Layout.Add(
                BackButton,
                GUIEngine.GUILocation.TopLeft,
                new UnityEngine.Vector2(
                    GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width,
                    0.0f));

            // Everything else confined to mapFrame so can be culled if aspect is too wide
            MapFrame = new GUIEngine.GUIContainer(GUI.Bounds);
            Root.Layout.Add(MapFrame, GUIEngine.GUILocation.Centre);

            // Rescale the map hotspots from 800x480 to screen pixels
            for (int h = 0; h < NumMapHotspots; ++h)
            {
                // MapHotspot is a struct, so this copies the entry and the static table stays in
                // reference units; Init can run again without scaling twice. Hotspots get no
                // offset because they are relative to their piece.
                MapHotspots[h] = MapHotspots800x480[h];
                MapHotspots[h].x *= scale.x;
                MapHotspots[h].y *= scale.y;
                MapHotspots[h].width *= scale.x;
                MapHotspots[h].height *= scale.y;
            }

            // Convert the map pieces from 800x480 to screen pixels, and add to Root
            for (int p = 0; p < NumMapPlaces; ++p)
            {
                // Pieces are scaled and also shifted by offset, because they are placed directly
                // on Root.
                MapPieces[p] = MapPieces800x480[p];
                MapPieces[p].x *= scale.x;
                MapPieces[p].x += offset.x;
                MapPieces[p].y *= scale.y;
                MapPieces[p].y += offset.y;
                MapPieces[p].w *= scale.x;
                MapPieces[p].h *= scale.y;

                // Takes the part after the first underscore of the item ID: for example,
                // Environment_Beach gives Beach and the texture GUI_Beach_MapPiece.
                string[] parts = MapPieces[p].id.ToString().Split('_');
                PlaceName[p] = parts[1];
                PlaceImage[p] = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_" + PlaceName[p] + "_MapPiece"));
                PlaceImage[p].ASize = new UnityEngine.Vector2(MapPieces[p].w, MapPieces[p].h);
                Root.Add(PlaceImage[p], new UnityEngine.Vector2(MapPieces[p].x, MapPieces[p].y));
            }

            YouAreHere = new GUIEngine.GUIContainer();
            // The marker is a square 15% of the map height. The cat image inside it is 10% of the
            // map height tall, and its width is 57/73 of that.
            YouAreHere.ASize = new UnityEngine.Vector2(mapImage.Size.y * 0.15f, mapImage.Size.y * 0.15f);
            YouAreHere.Background = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground"));
            GUIEngine.GUIImage yahImage = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Cat_Orange_Stripes")); // Could be dynamic!
            float catScale = mapImage.Size.y * 0.1f;
            yahImage.ASize = new UnityEngine.Vector2(catScale * 57 / 73, catScale);
            YouAreHere.Layout.Add(yahImage, GUIEngine.GUILocation.Centre);
            Root.Add(YouAreHere, UnityEngine.Vector2.zero);
        }

        // Decides whether this screen or the UpsellScreen should be shown, depending on whether
        // we are in trial mode.
        public override GUIEngine.GUIScreen SubstituteShowScreen()
        {
            // In trial mode the upsell screen is shown instead of the map.
            if (GameCodeShared.GameController.IsTrialMode)
            {
                return GUI.UpsellScreen;
            }
            else
            {
                return this;
            }
        }

        public override void OnInboundBegin()
        {
            // Resets the label, the touch tracking and any pending choice, so each visit starts
            // fresh.
            if (PlaceLabel != null)
            {
                Root.Remove(PlaceLabel);
            }
            PlaceLabel = null;

            touchPlace = -1;
            touchPlaceCount = 0;

            ChosenPlace = 0;
            GoTime = -1.0f;

            // Update unlocked status
            for (int p = 0; p < NumMapPlaces; ++p)
            {
                // A place counts as unlocked if its ID is in GameState.UnlockedItems. Locked
                // pieces are hidden here and skipped by SelectedPlace.
                PlaceUnlocked[p] = GameCodeShared.GameState.UnlockedItems.ContainsKey(MapPieces[p].id);
                PlaceImage[p].Visible = PlaceUnlocked[p];
            }

            int here = Here();
            YouAreHere.Effects.Clear();
            // Centres the marker on the hotspot whose index equals the home place's index.
            YouAreHere.Translation = 
                new UnityEngine.Vector2(
                    MapPieces[here].x + MapHotspots[here].x - 0.5f * YouAreHere.Size.x,
                    MapPieces[here].y + MapHotspots[here].y - 0.5f * YouAreHere.Size.y);

            base.OnInboundBegin();
        }

        private void ClearPlaceLabel()
        {
            if (PlaceLabel != null)
            {
                Root.Remove(PlaceLabel);
                PlaceLabel = null;
            }
        }

        private void ShowPlaceLabel(int _place)
        {
            GUIEngine.GUIText text = new GUIEngine.GUIText(GUIFonts.VeryLarge, GUI.Local(MapPieces[_place].id.ToString()));
            text.Colour = GUIEngine.GUIColour.Yellow;
            PlaceLabel = new GUIEngine.GUIContainer();
            PlaceLabel.TextPadding = new UnityEngine.Vector2(20f, 2f);
            PlaceLabel.Legend = text;
            PlaceLabel.Background = new GUIEngine.GUIImage(GUI.Renderer.WhiteTexture);
            // A white texture tinted to 30% black gives a translucent dark strip behind the yellow
            // name.
            PlaceLabel.Background.Colour = GUIEngine.GUIColour.Black * 0.3f;
            Root.Layout.Add(PlaceLabel, GUIEngine.GUILocation.Top);
        }

        // Find the place whose name is overlapping the screen position
        private int SelectedPlace(GUIEngine.GUIInputContext _context)
        {
            // Tests every hotspot of an unlocked piece, with inclusive edges around the hotspot
            // centre. A later match overwrites an earlier one, so the last matching hotspot wins.
            // Returns -1 when no hotspot matches.
            int place = -1;
            for (int h = 0; h < NumMapHotspots; ++h)
            {
                if (PlaceUnlocked[MapHotspots[h].piece])
                {
                    int p = MapHotspots[h].piece;
                    float dx = _context.GUITouch.UnfilteredTouchPosition.x - (MapPieces[p].x + MapHotspots[h].x);
                    float dy = _context.GUITouch.UnfilteredTouchPosition.y - (MapPieces[p].y + MapHotspots[h].y);
                    if (dx >= -0.5f * MapHotspots[h].width && dx <= 0.5f * MapHotspots[h].width &&
                        dy >= -0.5f * MapHotspots[h].height && dy <= 0.5f * MapHotspots[h].height)
                    {
                        place = p;
                    }
                }
            }
            return place;
        }

        public override void Update(GUIEngine.GUIUpdateContext _context)
        {
            // Do the flip after the YAH has finished.
            if (this.State == GUIEngine.GUIEffectState.Shown && GoTime >= 0.0f && GUI.ElapsedTime >= GoTime)
            {
                // GoTime is cleared first, so the choice is acted on only once.
                GoTime = -1.0f;

                // Choosing the current home returns straight to Home as the root screen. Any other
                // place goes through the loading screen, which runs GoToPlace and then shows Home.
                if (ChosenPlace == Here())
                {
                    this.ScreenManager.ShowScreenAsRoot("Home");
                }
                else
                {
                    GUI.LoadingScreen.Go(GoToPlace, "Home", true);
                }
            }

            base.Update(_context);
        }

        public override void HandleInput(GUIEngine.GUIInputContext _context)
        {
            // With no touch, the label is cleared. Touches inside the back button skip the map
            // logic but still reach base.HandleInput.
            if (_context.TouchState == GUIEngine.GUITouchState.Nothing)
            {
                ClearPlaceLabel();
            }
            else if (_context.TouchState != GUIEngine.GUITouchState.Nothing && 
                !BackButton.InputRect.Contains(_context.GUITouch.UnfilteredTouchPosition))
            {
                int place = SelectedPlace(_context);
                if (place != -1)
                {
                    switch (_context.TouchState)
                    {
                        case GUIEngine.GUITouchState.NewPress:
                        case GUIEngine.GUITouchState.MoveOrHold:
                            // On the first event over a new place, the count is set to 0. Each
                            // further event over the same place adds one. The label therefore
                            // appears when the count reaches 4, on the fifth consecutive event.
                            if (place != touchPlace)
                            {
                                ClearPlaceLabel();
                                touchPlace = place;
                                touchPlaceCount = 0;
                            }
                            else
                            {
                                // Display the name of the map area if we're still over it after 3 frames
                                ++touchPlaceCount;
                                if (touchPlaceCount > 3 && PlaceLabel == null)
                                {
                                    ShowPlaceLabel(place);
                                }
                            }
                            break;

                        // Releasing over a place plays a sound, records the choice, schedules
                        // Update to act one second later and animates the marker. InhibitInput
                        // then blocks further touches while the player waits.
                        case GUIEngine.GUITouchState.Release:
                            GUI.PlayOneShot(GUISounds.SelectMap);
                            ChosenPlace = place;
                            GoTime = GUI.ElapsedTime + 1.0f;
                            if (PlaceLabel == null)
                            {
                                ShowPlaceLabel(place);
                            }

                            // YouAreHere stuff
                            if (ChosenPlace == Here())
                            {
                                // The same place is chosen again, so the marker only pulses in
                                // place.
                                YouAreHerePulseEffect yahPulse = new YouAreHerePulseEffect();
                                YouAreHere.AddEffect(yahPulse);
                                yahPulse.Reshow();
                            }
                            else
                            {
                                // Rehide first fades the marker out. The effect's OnOutboundEnd
                                // then moves it to the new place and fades it back in.
                                YouAreHereMoveEffect yahMove = new YouAreHereMoveEffect(this);
                                YouAreHere.AddEffect(yahMove);
                                yahMove.Rehide();
                            }

                            this.ScreenManager.InhibitInput = true;
                            break;
                    }
                }
                else
                {
                    touchPlace = -1;
                    ClearPlaceLabel();
                }
            }

            base.HandleInput(_context);
        }

        private int Here()
        {
            // Finds the map index of the current home environment, falling back to 0 when that
            // environment is not one of the map pieces.
            GameCodeShared.UnlockableItemID here = GameCodeShared.GameState.HomeEnvironment;
            int iii = -1;
            for (int p = 0; p < NumMapPlaces; ++p)
            {
                if (MapPieces[p].id == here) { iii = p; break; }
            }
            return (iii == -1) ? 0 : iii;
        }

        public override void Draw(GUIEngine.GUIRenderContext _context)
        {
            base.Draw(_context);
        }

        private void DrawHotspots()
        {
            // Draws a translucent red quad over each hotspot, using the same rectangle that
            // SelectedPlace tests, with its alpha following TransitionPhase.
            for (int h = 0; h < NumMapHotspots; ++h)
            {
                int p = MapHotspots[h].piece;
                GUI.Renderer.DrawQuad(
                    new GUIEngine.GUIRectangle(
                        MapPieces[p].x + MapHotspots[h].x - 0.5f * MapHotspots[h].width,
                        MapPieces[p].y + MapHotspots[h].y - 0.5f * MapHotspots[h].height,
                        MapHotspots[h].width,
                        MapHotspots[h].height),
                    GUIEngine.GUIColour.Red * this.TransitionPhase * 0.5f,
                    GUIEngine.GUILayer.OverlayImage);
            }
        }

        #region Load the selected Home environment, with a screen transition
        public void GoToPlace()
        {
            // Passed to the loading screen: it sets the chosen environment as home, then loads the
            // MainInteraction level.
            GameCodeShared.GameController.LoadHomeEnvironment(MapPieces[ChosenPlace].id);
            LevelLoader.LoadLevel("MainInteraction");
        }
        #endregion

        #region YouAreHere effects

        private class YouAreHerePulseEffect : GUIEngine.GUIScaleInOutEffect
        {
            public YouAreHerePulseEffect()
                : base(1.0f, 1.25f)
            {
                // Grows from 1 to 1.25 and back, 0.25 seconds each way with no hold, and is
                // removed from the marker when done.
                this.ControlOwnerVisible = false;
                this.RemoveFromOwnerOnDone = true;
                this.SetDurations(0.25f, 0.0f, 0.25f);
            }
        }

        private class YouAreHereMoveEffect : GUIEngine.GUIFadeInOutEffect
        {
            private Map MapScreen;

            public YouAreHereMoveEffect(Map _map)
            {
                this.MapScreen = _map;
                this.ControlOwnerVisible = false;
                // Removed after both its shown and done states, so each fade leg is a one-shot
                // effect.
                this.RemoveFromOwnerOnDone = this.RemoveFromOwnerOnShown = true;
                this.SetTransitionDurations(0.2f);
            }

            public override void OnOutboundEnd()
            {
                // Once the fade-out ends, a fresh move effect fades the marker back in while a
                // pulse plays at the same time.
                YouAreHereMoveEffect yahMove = new YouAreHereMoveEffect(MapScreen);
                MapScreen.YouAreHere.AddEffect(yahMove);
                yahMove.Reshow();

                YouAreHerePulseEffect yahPulse = new YouAreHerePulseEffect();
                MapScreen.YouAreHere.AddEffect(yahPulse);
                yahPulse.Reshow();

                base.OnOutboundEnd();
            }

            public override void OnInboundBegin()
            {
                // Before fading in, moves the marker to the chosen place's hotspot centre, using
                // the same formula as Map.OnInboundBegin.
                int iii = MapScreen.ChosenPlace;
                MapScreen.YouAreHere.Translation =
                    new UnityEngine.Vector2(
                        MapScreen.MapPieces[iii].x + MapScreen.MapHotspots[iii].x - 0.5f * MapScreen.YouAreHere.Size.x,
                        MapScreen.MapPieces[iii].y + MapScreen.MapHotspots[iii].y - 0.5f * MapScreen.YouAreHere.Size.y);

                base.OnInboundBegin();
            }
        }
        #endregion

        private struct MapPiece
        {
            /// <summary>
            /// The environment this piece unlocks and shows, and whose name supplies its texture
            /// and label.
            /// </summary>
            internal GameCodeShared.UnlockableItemID id;
            internal float x, y, w, h;
        }

        private struct MapHotspot
        {
            /// <summary>
            /// Index into MapPieces: a hotspot counts only when that piece is unlocked, and its x
            /// and y are relative to that piece.
            /// </summary>
            internal int piece;
            internal float x, y, width, height;
        }
    }
}
