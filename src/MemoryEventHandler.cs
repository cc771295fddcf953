/*
 * Delegate type for memory events that carry MemoryEventArgs.
 */
namespace Camel
{
    public delegate void MemoryEventHandler(object sender, MemoryEventArgs e);
}
