using UnityEngine;
using System;

namespace MediaUtils
{
	#region "Wired to native code"
	/// <summary>
	/// Summary description for SystemInfomation.
	/// </summary>
public sealed class SystemInformation
{
    /// <summary>
    /// Fetched from the Android activity on first use and cached after that.
    /// </summary>
    private static AndroidJavaObject s_javaCameraObject = null;
	private static int s_backBufferWidth = 0;
	private static int s_backBufferHeight = 0;
	private static MediaImage s_photoImage = null;
	
	public SystemInformation()
    {
    }

    public static void Initialise(int _backBufferWidth, int _backBufferHeight)
    {
		s_backBufferWidth = _backBufferWidth;
		s_backBufferHeight = _backBufferHeight;
    }

	public static AndroidJavaObject GetJavaCameraObject
	{
	    get
	    {
	        if (s_javaCameraObject == null)
	        {
	            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.TrueColorActivity");
	            s_javaCameraObject = UnityPlayer.GetStatic<AndroidJavaObject>("mCameraPlugin");
	        }
	        return s_javaCameraObject;
	    }

		private set
		{
		}
	}

	
	
    public static int BackBufferWidth
    {
		get
		{
			return s_backBufferWidth;
		}

		private set
		{
		}
    }


    public static int BackBufferHeight
    {
		get
		{
			return s_backBufferHeight;
		}

		private set
		{
		}
    }
	
	public static MediaImage PhotoImage
	{
		get
		{
	      	return s_photoImage;
	    }

	    // The old image's texture is freed after the new one is stored.
	    set
	    {
			MediaImage oldImage = s_photoImage;
			s_photoImage = value;
			if (oldImage != null) 
			{
				oldImage.FreeTexture();
			}
		}
	}	
}

public class ImageSelector
{
	#region "Member Variables"
		/* Image */
		private MediaImage m_image;

		/* Visible state */
		private bool m_visible;

		/* Is this a dynamic or a static image selection operation? */
	   private bool m_staticMode;

		/* Is the data associated with the image valid? */
		private bool m_dataValid;
		
		/* Is the task complete? */
		private bool m_taskComplete;

		/* Type of plugin to use */
		private ImageSelectionType m_type;

		#endregion

		#region "Constructor"
      private ImageSelector()
      {
			m_staticMode = true;
			
			/* Default to camera */
			m_type = ImageSelectionType.IST_Camera;
      }

		#endregion
		#region Public Properties

		/// <summary>
		/// Single shared instance; the constructor is private.
		/// </summary>
		private static ImageSelector s_this = new ImageSelector();
		public static ImageSelector Get
		{
			get
	      	{
	          	return s_this;
	      	}

			private set
			{
			}
		}

	    public bool Visible
	    {
			get
			{
		      	return m_visible;
		  	}

			private set
			{
			}
		}

		public bool StaticMode
		{
			get
			{
				 return m_staticMode;
			}

			private set
			{
			}
		}

		public MediaImage Image
		{
			get
			{
				return m_image;
			}

			private set
			{
			}
		}
		
		public ImageSelectionType Type
		{
			get
			{
				return m_type;
			}	
			set
			{
				m_type = value;
			}
		}

	    public bool TaskComplete
	    {
			get
			{
				// Queries the native plugin on every read and caches the result for DataValid.
				m_taskComplete = SystemInformation.GetJavaCameraObject.Call<bool>("IsPhotoTaskComplete", new object[] {});
		      	return m_taskComplete;
	      	}

			private set
			{
			}
		}

	    public bool DataValid
	    {
			get
			{
		      	m_dataValid = SystemInformation.GetJavaCameraObject.Call<bool>("IsPhotoDataValid", new object[] {});
			
				// The Photo image will be null on initial start up due to photo data not being valid so create it here if it is null
				if((m_taskComplete == true) && (m_dataValid == true) && (m_image == null))
				{
					// Forces Cat to reskin itself only once (as the fur will return to normal skin after hatching)
					GameObject hatchingEgg = GameObject.Find("Cub");
					if(hatchingEgg != null)
					{
						FurMaterialSort furMaterialSort = hatchingEgg.GetComponent<FurMaterialSort>();
						if(furMaterialSort != null)
							furMaterialSort.Start();
					}
					// A 16x16 placeholder made once data first becomes valid; Reset clears it.
					m_image = new MediaImage(null,16,16);
				}
				
		  		return m_dataValid;
	      }

			private set
			{
			}
		}

		#endregion

		#region "Public Methods"
		/* Show the photo album*/
		public void Show()
	    {
	    	if (m_visible == false)
		   {
		   	// Clears local state and resets the native camera before opening a picker.
		   	Reset();
				ResetUnityPlugins();
				
				switch (m_type)
				{
			      case ImageSelectionType.IST_Camera:
			      {

					SystemInformation.GetJavaCameraObject.Call("ShowCamera", new object[] {});

			   	}
			      break;
			      case ImageSelectionType.IST_PhotoAlbum:
			      {

					SystemInformation.GetJavaCameraObject.Call("ShowPhotoPicker", new object[] {});
			      }
			      break;
			      // Other selection types open nothing.
			      default:
			      break;
				}
		   }
		}

		/* Reset the state */
		public void Reset()
		{	
			m_taskComplete = false;
			m_dataValid = false;
			m_visible = false;
			m_image = null;
		}

		public void ResetUnityPlugins()
		{
			SystemInformation.GetJavaCameraObject.Call("ResetCamera", new object[] {});
		}
		#endregion
}

#endregion
}
