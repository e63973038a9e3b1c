/*
 * Plain data holder pairing a DateTime with a SenderReceiver string.
 */
using System;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class LetterDate
    {
        public DateTime DateTime { get; set; }
        public string SenderReceiver { get; set; }

        public LetterDate()
        { }
    }
}
