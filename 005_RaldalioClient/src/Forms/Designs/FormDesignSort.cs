namespace Raldalio.Client.Forms.Designs;

/// <summary>The form design sort values its users name.</summary>
public enum FormDesignSort
{
    MostFiled,
    MostOpen,
    LastPublished,
}
