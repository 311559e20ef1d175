using UnityEngine;
using System;

namespace GUIEngine
{
	public class GUIPageInputEventArgs : EventArgs
	{
		public int Page;
		public GUIInputContext InputContext;
		public object UserObject;

		internal GUIPageInputEventArgs(int page, GUIInputContext inputContext, object userObject)
		{
			Page = page;
			InputContext = inputContext;
			UserObject = userObject;
		}
	}
	
	public class GUIPageSlideEventArgs : EventArgs
	{
		public int Page;
		public int Direction;
		public object UserObject;

		internal GUIPageSlideEventArgs(int page, int direction, object userObject)
		{
			Page = page;
			Direction = direction;
			UserObject = userObject;
		}
	}
	
	/// <summary>
	/// Page slider state machine. Positions and speeds are in screen units, and Wrap is one page
	/// length along the slide axis.
	/// </summary>
	public class GUIPageControl
	{
		public delegate void InputChange(object sender, GUIPageInputEventArgs args);
		public event InputChange InputPressEvent;		//invoked from handle input
		public event InputChange InputHoldEvent;		//invoked from handle input
		public event InputChange InputReleaseEvent;		//invoked from handle input
		
		public delegate void SlideChange(object sender, GUIPageSlideEventArgs args);
		public event SlideChange SlideBeginEvent;		//invoked from handle input / update on sliding 1st frame
		public event SlideChange SlideEndEvent;			//invoked from handle input / update on last frame before static

		public GUIRectangle SlideTriggerBounds;	//part of the page where slide is triggered from
		public bool SlidingTouch;		//set to true if user has slid the pages (bool check on any touch up)
		
		/// <summary>
		/// Stored in screen units but exposed as a fraction of a page, e.g. Wrap 800 and 0.03 gives
		/// 24 units.
		/// </summary>
		public float DragThreshold
		{
			get { return dragThreshold / Wrap; }
			set { dragThreshold = value * Wrap; }
		}
		
		public float SnapThreshold
		{
			get { return snapThreshold / Wrap; }
			set { snapThreshold = value * Wrap; }
		}
		
		public float SlideV			//slide speed when sliding
		{
			get { return slideV / Wrap; }
			set { slideV = value * Wrap; }
		}
		
		public float DriftV			//slide speed when transitioning from dragging to auto slide
		{
			get { return driftV / Wrap; }
			set { driftV = value * Wrap; }
		}
		
		/// <summary>
		/// Clamped to 0..1. 0 takes each new speed at once and 1 keeps the old speed forever.
		/// </summary>
		public float Vfilter
		{
			get { return vfilter; }
			set { vfilter = Mathf.Clamp(value, 0, 1); }
		}

		public int NumPages { get; private set; }
		public int Page { get; private set; }
		public bool DrawOtherPage { get { return Slidable && PageP != 0; } }
		public int OtherPage
		{
			get
			{
				if (DrawOtherPage == false)
					return Page;

				// PageP below zero means the page moved towards negative, so the next page trails
				// it. The index wraps even without RingOfPages.
				if (PageP < 0)
					return Page + 1 == NumPages ? 0 : Page + 1;
				
				return Page == 0 ? NumPages - 1 : Page - 1;
			}
		}

		public Vector2 PagePosition;		//positions of page / otherpage in screen space
		public Vector2 OtherPagePosition;
		
		public int InputHoldThreshold { get; set; }
		public bool Sliding { get { return PageP != 0 || State == InputState.Slide; } }	//sliding bool
		public bool SlidingOrWasSliding { get { return Sliding || SlidingTouch; } }			//checks if user has slid the page
		public bool Slidable { get { return slideDisabled == false && NumPages > 1; } }	//if the page is slidable

		public enum InputState
		{
			Nothing,
			Press,
			Slide
		}
		
		public InputState State;		//what is happening with page
		
		public	bool RingOfPages;		//if set true the pages loop on slides at end points
		public	bool HorizontalSlide;	//if we slide left / right

		//set everything to its starting state
		public void Reset(int _numPages, int _setPage)
		{
			// Zero or negative counts become a single page. An out-of-range page falls back to 0.
			if (_numPages <= 0)
			{
				NumPages = 1;
				Page = 0;
			}
			else
			{
				NumPages = _numPages;
				Page = (_setPage >= 0 && _numPages > _setPage) ? _setPage : 0;
			}

			PageP = DragP = DragV = 0.0f;
			State = InputState.Nothing;
			SlidingTouch = false;

			PagePosition = Vector2.zero;
			OtherPagePosition = Vector2.zero;
			
			//disable slide if there's 1 page
			slideDisabled = NumPages < 2;
			
			//set start positions
			UpdatePagePositions();
		}
		
		public void DisableSlide()
		{
			//cannot disable during animation
			if (Sliding)
				return;
			
			slideDisabled = true;
		}
		
		public void EnableSlide()
		{
			//cannot enable if there's 1 page
			if (NumPages <= 1)
				return;
			
			slideDisabled = false;
		}
		
		public void SlideToNextPage()
		{
			// Only starts from rest. A chain stops at its last page.
			if (PageP != 0 || slideDisabled || (RingOfPages == false && Page >= NumPages - 1))
				return;
			
			// Any nonzero PageP marks a slide, so Update runs AutoSlide. Negative DragV drives
			// DragP towards -Wrap and snaps to Page + 1.
			PageP = -1;
			DragP = 0;
			DragV = -slideV;
			
			if (SlideBeginEvent != null)
				SlideBeginEvent(this, new GUIPageSlideEventArgs(Page, -1, UserObject));
		}
		
		public void SlideToPreviousPage()
		{
			if (PageP != 0 || slideDisabled || (RingOfPages == false && Page <= 0))
				return;
			PageP = 1;
			DragP = 0;
			DragV = slideV;
			if (SlideBeginEvent != null)
				SlideBeginEvent(this, new GUIPageSlideEventArgs(Page, 1, UserObject));
		}
		
		public GUIPageControl(GUIPageControlType _type, GUIRectangle _bounds, object _userObject)
		{
			RingOfPages = _type == GUIPageControlType.HorizontalRing || _type == GUIPageControlType.VerticalRing;
			HorizontalSlide = _type == GUIPageControlType.HorizontalChain || _type == GUIPageControlType.HorizontalRing;

			Origin = new Vector2(_bounds.X, _bounds.Y);
			// Wrap must be set before the threshold and speed setters below, because they scale by
			// it.
			Wrap = HorizontalSlide ? _bounds.Width : _bounds.Height;
			// Half a page is the largest single touch move accepted before the jitter filter
			// discards it.
			fusedP = Wrap * 0.5f;
			
			UserObject = _userObject;
			
			SlideTriggerBounds = _bounds;
			
			//defaults
			Reset(0, 0);
			
			//default slide settings porportional to page size
			DragThreshold = 0.03f;				//3% off center to trigger autoslide on release
			SnapThreshold = 0.01f;				//1% on and off page
			SlideV = 2.0f;						//2 pages per sec
			DriftV = 0.2f;						//20% of a page per sec to consider not slide on release
			Vfilter = 0.5f;						//filter for sliders
			
			// Compared with the input context's touch ticks to decide when a press counts as a
			// hold.
			InputHoldThreshold = 2;
		}

		public void HandleInput(GUIInputContext _context)
		{
			switch (_context.TouchState)
			{
				case GUITouchState.NewPress:
				{
					//start the slide
					if (State == InputState.Nothing)
					{
						//only trigger when in the indicator part of the page
						if (SlideTriggerBounds.Contains(_context.GUITouch.UnfilteredTouchPosition.x, _context.GUITouch.UnfilteredTouchPosition.y) == true)
						{
							//we hold because we may want to slide a page
							_context.CaptureTouch();
							// Touch is captured so later move and release events arrive here.
							State = InputState.Press;
							DragV = 0;
							
							// Baseline for the per-event delta along the slide axis.
							prevTouchPos = _context.GUITouch.UnfilteredTouchPosition;
							DeltaP = prevDeltaP = 0;
							
							if (InputPressEvent != null)
								InputPressEvent(this, new GUIPageInputEventArgs(Page, _context, UserObject));
						}
					}
					break;
				}
				//on move / hold
				case GUITouchState.MoveOrHold:
				{
					if (State != InputState.Nothing)
					{
						Vector2 move = _context.GUITouch.UnfilteredTouchPosition;
						float side;
		
						if (HorizontalSlide == true)
						{
							DeltaP = move.x - prevTouchPos.x;
							side = move.y - prevTouchPos.y;
						}
						else
						{
							DeltaP = move.y - prevTouchPos.y;
							side = move.x - prevTouchPos.x;
						}
						
						//jitter filter
						if (DeltaP < -fusedP || DeltaP > fusedP)
						{
							// A jump over half a page in one event is dropped as noise, e.g. over
							// 400 on an 800 page.
							DeltaP = 0;  
							prevDeltaP = DeltaP;
						}
						else if (DeltaP == 0 && prevDeltaP != 0)
						{
							// One zero-delta event reuses the last delta once, so a stalled sample
							// does not stall the drag.
							DeltaP = prevDeltaP;
							prevDeltaP = 0f;
						}
						else
							prevDeltaP = DeltaP;
						
						//it may be we are scrolling a list or something else
						if (State != InputState.Slide && Mathf.Abs(DeltaP) <= Mathf.Abs(side))
							DeltaP = 0;
							
						// Before a slide starts, moves mostly across the axis were zeroed above.
						// In a chain, drag past either end page is blocked.
						if (RingOfPages == false)
						{
							//dont move too much so we can't move
							if ((DragP + DeltaP < 0.0f && Page >= NumPages - 1) || (DragP + DeltaP > 0.0f && Page <= 0))
								DeltaP = 0.0f;
						}

						// Updated even when the delta was zeroed, so each delta covers one event
						// only.
						prevTouchPos = move;
					}

					break;
				}
				//relase touch 
				case GUITouchState.Release:
				{
					DeltaP = prevDeltaP = 0;
					
					//end the slide
					if (State != InputState.Nothing)
					{
						// PageP is left as is, so Update auto-slides from the release point.
						State = InputState.Nothing;
						
						if (InputReleaseEvent != null)
							InputReleaseEvent(this, new GUIPageInputEventArgs(Page, _context, UserObject));
					}
					
					break;
				}
				//nothing
				case GUITouchState.Nothing:
				default:
				{
					DeltaP = prevDeltaP = 0f;
					
					//nothing has happened here
					if (PageP == 0)
					{
						// SlidingTouch clears only once the pages are at rest.
						SlidingTouch = false;
						PageP = DragV = DragP = 0;
					}

					break;
				}
			}
			
			//if we want to hold on page
			if (InputHoldEvent != null && State == InputState.Press && _context.GUITouchTicks >= InputHoldThreshold)
			{
				// Fires on every input call while pressed and at or over the threshold, not once.
				InputHoldEvent(this, new GUIPageInputEventArgs(Page, _context, UserObject));
			}

		}
		
		//update the page state
		public void Update(GUIUpdateContext _context)
		{
			// Drag speed is capped at three times the auto-slide speed, e.g. 2 pages/s on 800
			// gives 4800 per second.
			float maxv = slideV * 3.0f;
			
			//nothing happened / if we are sliding it does it slowly
			if (State == InputState.Nothing)
			{
				if (PageP == 0.0f)
					return;

				AutoSlide(_context.FrameTime);
			}
			else
			{
				// Turns this frame's move into a speed so it can be filtered against DragV.
				float dragv = DeltaP / _context.FrameTime;
				
				//clamp to max
				if (dragv < -maxv)
					dragv = -maxv;
				
				if (dragv > maxv)
					dragv = maxv;
			
				//filter speed changes
				DragV = vfilter * DragV + (1.0f - vfilter) * dragv;
			}
		
			//updates the slide amount
			if (DeltaP != 0.0f)
				UpdateSlidePosition();
			
			//begun slide
			if (State == InputState.Press)
			{
				// The first frame with nonzero PageP during a press turns the press into a slide.
				if (PageP != 0)
				{
					SlidingTouch = true;
					State = InputState.Slide;
					
					if (Slidable == true && SlideBeginEvent != null)
						SlideBeginEvent(this, new GUIPageSlideEventArgs(Page, PageP > 0f ? 1 : -1, UserObject));
				}
			}
			
			//update the pages
			if (Slidable == true)
				UpdatePagePositions();
		}
		
		//snap to a new page and tie up values
		private void SnapToPage(int page)
		{
			//wrap around index
			Page = page < 0 ? NumPages - 1 : page > NumPages - 1 ? 0 : page;
			
			//invoke only on state change
			if (Slidable == true && PageP != 0 && State == InputState.Nothing)
			{
				// Only when a slide ends with no touch active. Snaps during a drag raise no event.
				if (SlideEndEvent != null)
					SlideEndEvent(this, new GUIPageSlideEventArgs(Page, PageP > 0f ? 1 : -1, UserObject));
			}
			
			// Clearing PageP returns the control to rest, so Update stops auto-sliding.
			PageP = DragV = DragP = 0f;
		}
		
		//slide to target position
		private void AutoSlide(float _frameTime)
		{
			// A slow release goes back to the current page under half a page and on to the
			// neighbour past it. A faster release follows the throw.
			float dragv;
			
			float drift = Mathf.Abs(DragV);
			float drag = Mathf.Abs(DragP);
			
			//if we are hardly dragging just go in one direction
			if (drift < driftV)
			{
				//pick slide direction depending on finger position
				if (drag < Wrap * 0.5f)
					dragv = DragP > 0.0f ? -slideV : slideV;
				else
					dragv = DragP < 0.0f ? -slideV : slideV;
			}
			else
				dragv = DragV < 0.0f ? -slideV : slideV;

			//smooth the slide to its direction to make it look fluent (but fast enough to snap) 
			DragV = vfilter * DragV + (1.0f - vfilter) * dragv;
			// A nonzero DeltaP makes Update apply this step through UpdateSlidePosition.
			DeltaP = DragV * _frameTime;
		}
		
		//update the drag position and actual slide position
		private void UpdateSlidePosition()
		{
			//clamp drag position to one page either way
			if (DragP + DeltaP <= 0.0f)
			{
				// DragP stays within one page either way: -Wrap..Wrap.
				DragP += DeltaP;
				if (DragP < -Wrap)
					DragP = -Wrap;
			}
			else
			{
				DragP += DeltaP;
				if (DragP > Wrap)
					DragP = Wrap;
			}
			
			// different thresholds when we are in a slide
			float threshold = Sliding ? snapThreshold : dragThreshold;

			//offset to snap stuff to
			if (DragP >= -threshold && DragP <= threshold)
			{
				// While pressed, the centre zone does not snap, so the finger can hover near the
				// start.
				if (State != InputState.Press)
					SnapToPage(Page);
			}
			//offset of points close to either point
			else if (DragP <= -(Wrap - snapThreshold))
			{
				// Within snapThreshold of a full page commits to the neighbour.
				SnapToPage(Page + 1);
			}
			else if (DragP >= Wrap - snapThreshold)
			{
				SnapToPage(Page - 1);
			}
			//just slide between points
			else
			{
				// Crossing zero snaps back to the current page, so OtherPage never jumps sides
				// mid-drag.
				float oldP = PageP;
				
				//slide it by drag amount
				PageP = DragP;
				if ((oldP > 0.0f && PageP < 0.0f) || (oldP < 0.0f && PageP > 0.0f))
				{
					SnapToPage(Page);
				}
			}
		}
		
		//updates the page / otherpage position on sliding
		private void UpdatePagePositions()
		{
			// The other page sits one Wrap beyond on the far side, e.g. Origin 0, Wrap 800, PageP
			// -200 puts the page at -200 and the other at 600.
			if (HorizontalSlide == true)
			{
				PagePosition.x = Origin.x + PageP;
				PagePosition.y = Origin.y;
				OtherPagePosition.x = PageP < 0.0f ? Origin.x + PageP + Wrap : Origin.x + PageP - Wrap;
				OtherPagePosition.y = Origin.y;
			}
			else
			{
				PagePosition.x = Origin.x;
				PagePosition.y = Origin.y + PageP;
				OtherPagePosition.x = Origin.x;
				OtherPagePosition.y = PageP < 0.0f ? Origin.y + PageP + Wrap : Origin.y + PageP - Wrap;
			}
		}

		//all the boring settings for the slide
		
		private Vector2 Origin;		//top left of the page
		private float	Wrap;			//width / height used for wrapping around pos
		
		private float	DragP;		//drag position, offset of the page
		private float	DragV;		//speed of drag
		private float	DeltaP;		//speed x delta time
		/// <summary>
		/// 0 means at rest. The sign tells which neighbour shows.
		/// </summary>
		private float	PageP;		//page position to snap to
		
		private float	dragThreshold;	//how far off center before we slide to other side
		private float	snapThreshold;	//amount close to side before snap to it
		private float	vfilter;		//filter for the slide movement transition
		private float	slideV;		//speed of slide when we auto slide
		/// <summary>
		/// Speed below which a released drag counts as not thrown.
		/// </summary>
		private float	driftV;
		
		private object 	UserObject;
		
		private Vector2 prevTouchPos;
		private float	prevDeltaP;
		
		private float	fusedP;

		private bool slideDisabled;
	}
}
