/*
 * Plays the credits as a timed slideshow of pages that fade in and out. LoadCredits reads a page,
 * group and entry tree from an XML file once, at Init. On each entry to the screen, two
 * full-screen containers are built, and ShowNextPage fills them in turn with text and pictures.
 * Update waits until neither container is visible before fading in the freshly filled one. It then
 * advances after PageShowTime and closes the screen after the last page. PageIndex, DPageIndex and
 * PageChangeTime are shared state between ShowNextPage and Update.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml.Serialization;

using GUIEngine;
using GameCodeShared;

////////////////////////////

namespace FrontEnd
{
	public class Credits : FrontEndScreen 
	{
		/// <summary>
		/// Seconds from the moment ShowNextPage fills a page until Update may advance; any wait for
		/// the outgoing page to fade counts against it.
		/// </summary>
		private const float		PageShowTime = 5.0f;
		private const float		PageFadeTime = 0.5f;
		private const float		PageFadeInDelay = 0.25f;
		/// <summary>
		/// Vertical step per group-title line, as a fraction of screen height; RLineSpacing is the
		/// step per name line.
		/// </summary>
		private const float 	RLineSpacingTitle = 0.08f;
		private const float 	RLineSpacing = 0.062f;
		/// <summary>
		/// ShowNextPage loops over exactly this many entries of pictures, so it must equal that
		/// array's length.
		/// </summary>
		private const int numPictures = 11;

		/// <summary>
		/// Filled by LoadCredits in file order; ShowNextPage needs at least one page, since it
		/// takes the index modulo Pages.Count.
		/// </summary>
		private List<Page>      Pages;
		private int 			PageIndex;

		/// <summary>
		/// Double buffer: DPageIndex selects the container holding the incoming page, and the other
		/// one holds the outgoing page while it fades.
		/// </summary>
		private GUIContainer[]  DPages = new GUIContainer[2];
		private GUIEffect[]     DEffects = new GUIEffect[2];
		private int				DPageIndex;

		private float			PageChangeTime;
		public Credits(string _name) : base(_name)
		{
		}

		//structure
		private class Group
		{
			public string		Title;
			public List<string> Culprits;

			public Group()
			{
				Culprits = new List<string>();			
			}
		};

		//structure
		private class Page
		{
			public string		Title;
			public List<Group>	Groups;

			public Page()
			{
				Groups = new List<Group>();
			}
		};

		public override void Init()
		{
			//load credits from Credits.xml
			LoadCredits();
			base.Init();

		}

		public override void Clear()
		{
			// Drops the display containers; OnInboundBegin recreates both on the next entry.
			DPages[0] = DPages[1] = null;
			base.Clear();
		}

		public override void OnInboundBegin()
		{
			// Loads the credits textures as a group; OnOutboundEnd unloads the same group.
			GameCodeShared.GameController.ResManager.LoadSeparateGroup("GUICredits");
			Root.Clear();
		
			//back button.
			BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

			//background
			Root.Background = new GUIImage(Rendering.ResTexture2D.Get("GUI_Credits_Background"));

			// Builds both buffers identically, starting hidden, each with its own fade effect that
			// waits PageFadeInDelay before fading in.
			for (int i = 0; i < 2; i++)
			{
				//to show credits.
				DPages[i] = new GUIContainer();
				DPages[i].RSize = new Vector2(1, 1);
				Root.Layout.Add(DPages[i], GUILocation.Bottom);
				DPages[i].Visible = false;

				DEffects[i] = new GUIFadeInOutEffect();
				((GUIFadeInOutEffect)DEffects[i]).SetTransitionDurations(PageFadeTime);
				((GUIFadeInOutEffect)DEffects[i]).SetDelays(PageFadeInDelay, 0.0f);
				DPages[i].AddEffect(DEffects[i]);
			}

			//set page to last
			PageIndex = Pages.Count - 1;
			// PageIndex starts on the last page and DPageIndex on 1, so the first ShowNextPage
			// wraps both to 0 and shows page 0 in container 0.
			DPageIndex = 1;
			pause = false;
			ShowNextPage();

			base.OnInboundBegin();
		}

		public override void OnOutboundEnd()
		{
			GameCodeShared.GameController.ResManager.UnloadSeparateGroup("GUICredits");
			base.OnOutboundEnd();
		}


		struct picture
		{
			internal string page;
			internal float x;
			internal float y;
			internal float scaleW;
			internal string resource;
			internal float AR;
		}

		static picture[] pictures = new picture[]{
			new picture{page = "P3", x = 0.2f, y = 0.7f, scaleW = 0.3f, resource = "Cat05", AR = 1.680134680f},

			new picture{page = "P3", x = 0.8f, y = 0.3f, scaleW = 0.3f, resource = "Cat06", AR = 1.501694915f},

			new picture{page = "P4", x = 0.5f, y = 0.72f, scaleW = 0.5f, resource = "Cat04", AR = 1.087221096f},

			new picture{page = "P5", x = 0.5f, y = 0.75f, scaleW = 0.27f, resource = "Cat03", AR = 0.9457627119f},

			new picture{page = "P10", x = 0.5f, y = 0.6f, scaleW = 0.5f, resource = "Cat02", AR = 1.449180328f},

			new picture{page = "P19", x = 0.5f, y = 0.72f, scaleW = 0.5f, resource = "Cat04", AR = 1.087221096f},

			new picture{page = "P22", x = 0.5f, y = 0.6f, scaleW = 0.5f, resource = "Cat01", AR = 2.321766562f},

			new picture{page = "P23", x = 0.5f, y = 0.75f, scaleW = 0.27f, resource = "Cat03", AR = 0.9457627119f},

			new picture{page = "P25", x = 0.5f, y = 0.6f, scaleW = 0.5f, resource = "Cat01", AR = 2.321766562f},

			new picture{page = "P30", x = 0.2f, y = 0.7f, scaleW = 0.3f, resource = "Cat05", AR = 1.680134680f},

			new picture{page = "P30", x = 0.8f, y = 0.3f, scaleW = 0.3f, resource = "Cat06", AR = 1.501694915f},
		};

		/// <summary>
		/// Retires the visible page and fills the other buffer with the next page, stacking lines
		/// downward from the top.
		/// </summary>
		void ShowNextPage()
		{
			//hide/rehide currently shown page
			int now = DPageIndex;
			// Only a page actually on screen is faded out; on the first call both buffers are
			// still hidden.
			if(DPages[now].Visible)
			{
				DEffects[now].Rehide();
			}

			//move to new page
			PageIndex = (PageIndex+1) % Pages.Count;

			// XOR with 1 flips between buffers 0 and 1.
			DPageIndex = DPageIndex^1;
			now = DPageIndex;
			DPages[now].Clear();

			// Kept hidden so Update can fade it in once the old page is gone.
			DPages[now].Visible = false;

			Vector2 titleShift = new Vector2(0, GUI.Bounds.Height * RLineSpacingTitle);
			Vector2 shift = new Vector2(0, GUI.Bounds.Height * RLineSpacing);
			Vector2 offset = new Vector2(0,0);
			// offset accumulates per line. At height 1000, one title line sits at 0 and moves the
			// offset to 80; two names sit at 80 and 142, ending at 204. The gap after the group
			// brings the next group to 284.
			foreach (Group group in Pages[PageIndex].Groups)
			{
				//add an overall title
				string[] lines = group.Title.Split('\n');
				foreach (string line in lines)
				{
					// Empty segments, for example from a trailing newline, take no space in
					// titles; name lines are not filtered this way.
					if (line != string.Empty)
					{
						GUIText groupTitle = new GUIText(GUIFonts.LargeB, line);
						groupTitle.Colour = GUIColour.Black;
						groupTitle.DropShadow = false;
						DPages[now].Layout.Add(groupTitle, GUILocation.Top, offset);
						offset += titleShift;
					}
				}
				//add a group of names
				foreach(string culprit in group.Culprits)
				{
					lines = culprit.Split('\n');
					foreach(string line in lines)
					{
						GUIText culprits = new GUIText(GUIFonts.Small, line);
						culprits.Colour = GUIColour.Black;
						culprits.DropShadow = false;
						DPages[now].Layout.Add(culprits,GUILocation.Top, offset);
						offset += shift;
					}
				}
				offset += titleShift;
			}

			for (int x = 0; x < numPictures; ++x)
			{
				// Pictures are matched by the page's Title attribute, so a page can carry several
				// pictures or none.
				if (pictures[x].page == Pages[PageIndex].Title)
				{
					GUIImage img = new GUIImage(Rendering.ResTexture2D.Get("GUI_Credits_" + pictures[x].resource));
					// Width is a fraction of screen width, and height follows from dividing by AR.
					// With a 1000-wide screen and scaleW 0.5, w is 500.
					float w = GUI.Bounds.Width * pictures[x].scaleW;
					img.ASize = new Vector2(w, w / pictures[x].AR);

					// Subtracting half the size puts the picture's centre at (x, y) given as
					// fractions of the screen.
					DPages[now].Add(img,	new Vector2(pictures[x].x * GUI.Bounds.Width - img.ASize.x*0.5f,
												pictures[x].y * GUI.Bounds.Height - img.ASize.y*0.5f));
				}
			}

			PageChangeTime = GUI.ElapsedTime + PageShowTime;
		}

		bool pause = false;
		public override void Update (GUIUpdateContext _context)
		{
			if (State == GUIEffectState.Shown && !pause)
			{
				int now = DPageIndex;
				// A new page is only made visible when both buffers are hidden, so it never fades
				// in over the outgoing one.
				if (!DPages[now].Visible && !DPages[now^1].Visible)
				{
					DPages[now].Visible = true;
					DEffects[now].Reshow();
				}
				else if (GUI.ElapsedTime >= PageChangeTime)
				{
					// The last page ends the screen instead of wrapping back to the first.
					if (PageIndex == Pages.Count - 1)
					{
						ScreenManager.UnshowScreen();
					}
					else
					{
						ShowNextPage();
					}
				}
			}
			base.Update(_context);

		}

		private void LoadCredits()
		{
			string filename = "GUI/Credits/Credits.xml";

			Pages = new List<Page>();
			// Streams the XML. Each element attaches to the most recent parent seen before it, and
			// Group or Entry elements that appear before any parent are ignored.
			using (var reader = XmlFileUtils.OpenFileAsXmlReader(filename, false))
			{
				Page page = null;
				Group group = null;

				while (reader.Read())
				{
					if (reader.IsStartElement())
					{
						if (reader.Name == "Page")
						{
							page = new Page();
							Pages.Add(page);
							page.Title = reader["Title"];
						}
						else if (reader.Name == "Group" && page != null)
						{
							group = new Group();
							string title = reader["Title"];
							// Values that begin with "GUI_" are treated as localisation keys;
							// anything else is shown as written.
							if (title.IndexOf("GUI_") == 0)
							{
								title = GUI.Local(title);
							}
							group.Title = title;
							page.Groups.Add(group);
						}
						else if (reader.Name == "Entry" && group != null)
						{
							string entry = reader["Name"];
							if (entry.IndexOf("GUI_") == 0)
							{
								entry = GUI.Local(entry);
							}
							group.Culprits.Add(entry);
						}
					}
				}
			}
		}
	}
}
