/*
 * Fifteen string keys for the drawer's modes. Most use camel case, but PickUp's value is all
 * lowercase "pickup", so compare against the constant rather than retyping the name.
 */
namespace EvtaRel.UI.Property.Drawer;

public static class PropertyModes
{
    public const string Item = "item";
    public const string Holder = "holder";
    public const string Booking = "booking";
    public const string Issue = "issue";
    public const string Return = "return";
    public const string ReturnAll = "returnAll";
    public const string AddItem = "addItem";
    public const string EditItem = "editItem";
    public const string EditKind = "editKind";
    public const string Service = "service";
    public const string Odometer = "odometer";
    public const string Book = "book";
    public const string PickUp = "pickup";
    public const string BringBack = "bringBack";
    public const string CancelBooking = "cancelBooking";
}
