// Replacement for the NGUI UI kit: UISlicedSprite.
public partial class UISlicedSprite : UISprite
{
}
