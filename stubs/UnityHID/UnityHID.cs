/*
 * Stand-in for UnityHID, an outside HID plug-in that GData.cs names with `using` and of which
 * nothing is used: only its namespace is declared here.
 */
namespace UnityHID
{
}
