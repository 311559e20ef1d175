/*
 * Draws the photo image's render texture each frame through a sprite batch whenever draw
 * parameters can be calculated.
 */
using UnityEngine;
using Brarato;
using MediaUtils;

public partial class PhotoBackground : MonoBehaviour
{
    SpriteBatch m_spriteBatch;

    public PhotoBackground()
    {
    }

    public void Start()
    {
        // The batch is created in Start, so Update relies on Start having run first.
        m_spriteBatch = new SpriteBatch(-2.0f);
    }
    
    public void Update()
    {
        Vector2 pivot, position, scale;
        float rotation;

        if (CalculatePhotoDrawParameters(out position, out pivot, out scale, out rotation))
        {
            SpriteBatchImpl.Advance(true);
            m_spriteBatch.Begin(Brarato.SpriteSortMode.Deferred);
            m_spriteBatch.Draw(SystemInformation.PhotoImage.RenderTexture, position, null, Color.white, rotation, pivot, scale, SpriteEffects.None, 0);
            m_spriteBatch.End();
        }
    }

    /// <summary>
    /// True only when both the photo image and its render texture exist; the image is checked first
    /// so the second test never reads through null.
    /// </summary>
    public static bool IsPhotoImageAvailable()
    {
        return (SystemInformation.PhotoImage != null)
            && (SystemInformation.PhotoImage.RenderTexture != null);
    }
}
