namespace Raldalio.Core;

/// <summary>The list an alert kind lands on.</summary>
public enum AlertList
{
    ToDoList,
    Notification,
    ToDo = ToDoList,
    Notifications = Notification
}
