/*
 * Empty class with no members, so only its type can carry meaning.
 */
using System.Windows;

namespace Welralin.GUI.WPF.Messages
{
    public class LogOnMessage
    {
    }
}
