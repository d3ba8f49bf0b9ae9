// Stand-in for the Procedural UI Image package (namespace UnityEngine.UI.ProceduralImage): an Image
// drawn with rounded corners; here the Image's state (color, sprite) is all the scripts touch.
namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image { }
}
