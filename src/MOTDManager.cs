using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

/// <summary>
/// Preloads the images named by message-of-the-day templates, so they are cached before a message
/// is shown.
/// </summary>
public class MOTDManager
{
    static EB.Action<string> _motdPersistentImageCacheRequestComplete = ( filePath ) => { return; };
	static Dictionary<string, int> _downloadedMOTDImages = new Dictionary<string, int>();
	
	/// <summary>
	/// Initialize the MOTD system with a pre-determined set of image paramaters
	/// </summary>
	public static void Initialize()
	{        
        List<MOTDTemplate> templates = EB.Sparx.Hub.Instance.MOTDManager.Templates;
        foreach( MOTDTemplate template in templates )
        {
            // Templates that are not valid are skipped entirely.
            if( template.IsValid )
            {
                List<string> paramNames = GetTemplateImageParams( template.Name );

                foreach( string param in paramNames )
                {
                    string url = template.GetParamAsImage( param );
                    // An image parameter with no URL is skipped rather than requested.
                    if(!string.IsNullOrEmpty(url))
                    {
                        // The completion callback is empty because only the cache side effect is
                        // needed here.
                        EB.Cache.Precache(url, ( filePath ) => { return; });
                    }
                }
            }     
        }
	}
	
	/// <summary>
	/// Utility function - returns the image parameter names of a template
	/// </summary>
	/// <param name="template">
	/// A <see cref="string"/>
	/// </param>
	/// <returns>
	/// A <see cref="List<string>"/>
	/// </returns>
	public static List<string> GetTemplateImageParams( string template )
	{
		// Unknown, null or empty template names return an empty list, so Initialize precaches
		// nothing for them.
		List<string> paramNames = new List<string>();
		
		if( !string.IsNullOrEmpty( template ) )
		{	
			switch( template )
			{
				// Both of these templates carry their image under the same parameter name.
				case "motd_1_image":
                case "motd_sale":
                    paramNames.Add( "imageURL" );
					break;					
				default:
					break;
			}
		}

        return paramNames;
		
	}
}
