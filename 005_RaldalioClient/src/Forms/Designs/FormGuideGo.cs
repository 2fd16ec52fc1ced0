namespace Raldalio.Client.Forms.Designs;

/// <summary>The form guide go values its users name.</summary>
public enum FormGuideGo
{
    Preview,
    Publish,
    Tab,
}
