/*
 * Delegate type for parameter-change events with ParameterChangeEventArgs.
 */
namespace Camel
{
    public delegate void ParameterChangeEventHandler(object sender, ParameterChangeEventArgs e);
}
