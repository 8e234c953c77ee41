/*
 * Connection states, with None as the default zero value.
 */
namespace ELREVIA.OpcUaClientEditor.Domain
{
    public enum ConnectionStatus { None, Connected, NotConnected, Error };
}
