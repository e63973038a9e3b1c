/*
 * Tags properties that NotificationObject re-raises by alias through InvalidateControl, or through
 * InvalidateAllControls unless IgnoreInvalidateAll is set.
 */
using System;

namespace Dorvalin.DocMan.Infrastructure
{
    public class InvalidateControlAttribute : Attribute
    {
        public readonly string[] Aliases;

        public bool IgnoreInvalidateAll { get; set; }

        public InvalidateControlAttribute(params string[] aliases)
        {
            Aliases = aliases;
        }
    }
}
