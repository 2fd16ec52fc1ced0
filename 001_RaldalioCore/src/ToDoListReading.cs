namespace Raldalio.Core;

public class ToDoListReading
{
}
