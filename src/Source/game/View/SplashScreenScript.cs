using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;

public class SplashScreenScript : MonoBehaviour
{
	public void Start()
	{
		GetVersion();
	}
	
    private IEnumerator ContinueAfterPause()
    {
        yield return new WaitForSeconds(0.5f);
        LevelLoader.LoadLevel("StartScreen");
    }
	
	private void GetVersion()
	{
		TextAsset svnInfo = Resources.Load( "svn-info" ) as TextAsset;
		// A missing resource leaves BuildVersion unchanged.
		if( svnInfo != null )
		{
			MemoryStream stream = new MemoryStream( svnInfo.bytes );
			using( XmlReader reader = XmlReader.Create( stream ) )
			{
				// Read over <svn-info> (so we don't try to read it as an attribute)
				reader.ReadStartElement();
				
				// Move onto (and read into) <commit revision="...">
				if (reader.ReadToFollowing("commit"))
				{
					// Only the first commit element is used. A missing revision attribute yields
					// null.
					GameCodeShared.GameController.BuildVersion = reader["revision"];
				}
			}
		}
	}
}
