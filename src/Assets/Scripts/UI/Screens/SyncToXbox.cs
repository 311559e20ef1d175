/*
 * Shows a QR code that encodes the current cat setup. SubstituteShowScreen first sends the user
 * through the shared instruction screen, filling in its text; when OK leads back here with
 * InstructionsShown set, the flag is consumed and this screen is shown. Init builds the header and
 * the instructions pane once. Each OnInboundBegin builds a 9-byte payload from GameState, encodes
 * it into a 256x256 texture and replaces the code image on the right. The native qrCodec library
 * does the encoding on Android; other platforms get a placeholder texture.
 */
using System.Runtime.InteropServices;
using GUIEngine;
using Rendering;
using UnityEngine;
using GameCodeShared;

namespace FrontEnd
{
	public class SyncToXbox : FrontEndScreen
	{
		/// <summary>
		/// Passed by reference to native code, so the field order and types must stay in this
		/// sequential layout.
		/// </summary>
		[StructLayout (LayoutKind.Sequential)]
		public struct QrEncodeData
		{
			public int		_inBufferSizeInBytes;
			public ErrorCorrectionLevels	_errorLevel;
			public int		_textureWidth;
			public int		_textureHeight;
			public int		_texturePitch;
			public OutputFormats	_format;
			public int		_minVersionNumber;
		}

		/// <summary>
		/// Native encoder. It reads _inBuffer and writes one packed pixel per uint into _outBuffer,
		/// which the caller sizes to width*height.
		/// </summary>
		[DllImport("qrCodec")] private static extern bool EncodeQrCode(ref QrEncodeData myStruct, [In] byte[] _inBuffer, [Out] uint[] _outBuffer);

		/// <summary>
		/// Enum values cross into native code as integers, so the numbers must stay fixed.
		/// </summary>
		public enum ErrorCorrectionLevels
		{
			ECL_LEVEL_L = 0,
			ECL_LEVEL_M = 1,           
			ECL_LEVEL_Q = 2,           
			ECL_LEVEL_H = 3          
		};

		public enum OutputFormats
		{
			OF_XRGB,
			OF_LUM,
		};

		private GUIContainer FrameTop;
		private GUIContainer FrameBottom;
		private Texture2D CurrentEncodedTexture;
		private GUIContainer infoPane;

		public SyncToXbox( string _name ) : base(_name) {}

		public override GUIScreen SubstituteShowScreen()
		{
			if (GUI.SyncInstructionsScreen.InstructionsShown)
			{
				// Consumes the flag so the next visit shows the instructions again.
				GUI.SyncInstructionsScreen.InstructionsShown = false;
				return this;
			}

			GUI.SyncInstructionsScreen.Title = GUI.Local("GUI_SYNC_TO_XBOX_360");
			GUI.SyncInstructionsScreen.ShowScreenOnOK = this;
			GUI.SyncInstructionsScreen.Instructions = GUI.Local("GUI_TO_SCAN_STONE_HELP_1") + "\n\n" +
				GUI.Local("GUI_TO_SCAN_STONE_HELP_2") + "\n" +
				GUI.Local("GUI_TO_SCAN_STONE_HELP_3") + "\n" +
				GUI.Local("GUI_TO_SCAN_STONE_HELP_4") + "\n" +
				GUI.Local("GUI_TO_SCAN_STONE_HELP_5") + "\n"
				;

			return GUI.SyncInstructionsScreen;
		}

		public override void Init()
		{
			FrameTop = new GUIContainer();
			FrameTop.RSize = new Vector2(1.0f, 0.2f);
			Root.Layout.Add(FrameTop, GUILocation.Top);

			FrameBottom = new GUIContainer();
			FrameBottom.RSize = new Vector2(0.95f, 0.8f);
			Root.Layout.Add(FrameBottom, GUILocation.Bottom);

			FrameTop.Background = new GUIImage(ResTexture2D.Get("GUI_header_blue"));

			GUIText title = new GUIText(GUIFonts.LargeB, GUI.Local("GUI_SYNC_TO_XBOX_TITLE"));
			title.Colour = GUIColour.Yellow;
			FrameTop.Layout.Add(title, GUILocation.Top);

			// The info pane is square, with its side capped at 90% of the bottom frame's height
			// and 45% of its width. OnInboundBegin repeats this formula so the code image is the
			// same size.
			float		infoSize = Mathf.Min(FrameBottom.Size.y * 0.9f, FrameBottom.Size.x * 0.45f);

			infoPane = new GUIContainer();
			infoPane.ASize = new Vector2(infoSize, infoSize);
			infoPane.Background = new GUIImageFramed(ResTexture2D.Get("GUI_InfoBackground"), 10.0f, 10.0f);
			FrameBottom.Layout.Add(infoPane, GUILocation.CentreLeft);

			GUIText	instructionsHeading = new GUIText(GUIFonts.Medium, GUI.Local("GUI_Instructions"));
			instructionsHeading.Colour = GUIColour.Yellow;
			infoPane.Layout.Add(instructionsHeading, GUILocation.Top, new Vector2(0.0f, infoPane.Size.y * 0.04f));

			GUIDialog	dialog = new GUIDialog();
			dialog.TextPadding = Vector2.zero;
			dialog.MaxTextWidth = infoPane.Size.x * 0.84f;
			dialog.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_SYNC_TO_XBOX_INSTRUCTIONS"));
			infoPane.Layout.Add(dialog, GUILocation.TopLeft, new Vector2(infoPane.Size.x * 0.08f, infoPane.Size.y * 0.25f));

			BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft);

			base.Init();
		}



		GUIImage scanImage;
		public override void OnInboundBegin()
		{
			// The texture is rebuilt on every entry, so it reflects GameState at that moment.
			CreateEncodedTexture();
			Texture2D			whichImage	= CurrentEncodedTexture;
			float				infoSize = Mathf.Min(FrameBottom.Size.y*0.9f, FrameBottom.Size.x*0.45f);

			// The previous code image is removed so only one stays in the layout.
			if (scanImage != null)
				FrameBottom.Remove(scanImage);

			scanImage = new GUIImage(whichImage);
			scanImage.ASize = new Vector2(infoSize, infoSize);
			scanImage.SortKey = 21;
			FrameBottom.Layout.Add(scanImage, GUILocation.CentreRight);
			base.OnInboundBegin();
		}
          
		private void CreateEncodedTexture()
		{
			// Payload layout: four fixed header bytes, then four code bytes from
			// ConnectivityCodes, then a checksum byte.
			byte[] myEncodeData = new byte[9];
              
			myEncodeData[0] = (byte)'K';
			myEncodeData[1] = (byte)'M';
			myEncodeData[2] = (byte)'O';
			myEncodeData[3] = (byte)'B';
			myEncodeData[4] = ConnectivityCodes.GetCatCode(GameState.Cat.Breed);
			myEncodeData[5] = ConnectivityCodes.GetEnvironmentCode(GameState.HomeEnvironment);
			myEncodeData[6] = ConnectivityCodes.GetPendantCode(GameState.Cat.Pendant);
			myEncodeData[7] = ConnectivityCodes.GetCollarCode(GameState.Cat.Collar);
			myEncodeData[8] = 0xFF;

			// Add in the checksum value.
			uint checksumAcc = 0;

			// The checksum is the sum of bytes 0 to 7, keeping only the low byte. For example, a
			// sum of 0x1A3 stores 0xA3.
			for (uint count = 0; count < 8U; count++)
			{
				checksumAcc += myEncodeData[count];
			}
			myEncodeData[8] = (byte)(checksumAcc & 0x000000FF);

			CurrentEncodedTexture = QrEncodeForPlatform(ref myEncodeData, 256, 256);
		}

		private Texture2D QrEncodeForPlatform(ref byte[] _dataToEncode, int width, int height)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				// One uint per pixel, so the row pitch passed to the encoder is width*4 bytes.
				uint[] outBuffer = new uint[width * height];
				QrEncodeData theData = new QrEncodeData();

				theData._inBufferSizeInBytes = _dataToEncode.Length;
				theData._errorLevel = ErrorCorrectionLevels.ECL_LEVEL_H;
				theData._textureWidth = width;
				theData._textureHeight = height;
				theData._texturePitch = width * 4;
				theData._format = OutputFormats.OF_XRGB;
				theData._minVersionNumber = 2;
	
				EncodeQrCode(ref theData, _dataToEncode, outBuffer);
				Color32[] properBuffer = new Color32[width * height];

				int sourceIndex, destIndex;

				// Rows are copied in reverse order: with height 256, destination row 0 takes
				// source row 255. This flips the image vertically into the texture's pixel order.
				for (int hInd = 0; hInd < height; hInd++)
				{
					sourceIndex = (height - 1 - hInd) * width;
					destIndex = hInd * width;
					for (int wInd = 0; wInd < width; wInd++)
					{
						// Byte 0 of each packed pixel goes to red, byte 1 to green and byte 2 to
						// blue. The top byte is dropped and alpha is forced to opaque.
						properBuffer[destIndex].r = (byte)(outBuffer[sourceIndex] & 0x000000FF);
						properBuffer[destIndex].g = (byte)((outBuffer[sourceIndex] >> 8) & 0x000000FF);
						properBuffer[destIndex].b = (byte)((outBuffer[sourceIndex] >> 16) & 0x000000FF);
						properBuffer[destIndex].a = 255;

						sourceIndex++;
						destIndex++;
					}
				}

				Texture2D	retVal;

				// Created without mipmaps. Apply uploads the pixels written by SetPixels32.
				retVal = new Texture2D(width, height, TextureFormat.ARGB32, false);

				retVal.SetPixels32(properBuffer);
				retVal.Apply();

				return retVal;
			}
			else
			{
				// Non-Android platforms show a fixed placeholder instead of a real code.
				return ResTexture2D.Get("GUI_Placeholder1");
			}
		}
	}
}
