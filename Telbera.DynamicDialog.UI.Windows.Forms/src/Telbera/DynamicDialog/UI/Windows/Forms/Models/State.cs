/*
 * Snapshot of control states for one id, keyed by string. Update takes over the other snapshot's
 * dictionary itself, so both objects then share one dictionary and later changes made through
 * either show in both.
 */
using System.Collections.Generic;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class State
    {
        public State(int id)
        {
            Id = id;
            StateCollection = new Dictionary<string, IGeneratedControlState>();
        }

        public int Id { get; set; }

        public Dictionary<string, IGeneratedControlState> StateCollection { get; set; }

        public void Update(State newState)
        {
            StateCollection = newState.StateCollection;
        }
    }
}
