/*
 * Keeps at most one State per Id in memory. Save merges into an existing State with the same Id by
 * taking the new one's dictionary, or adds the new State when there is none; Get returns the
 * matching State or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class StateManager
    {
        private readonly List<State> _states = new List<State>();

        public void Save(State state)
        {
            State existingState = _states.FirstOrDefault(f => f.Id == state.Id);

            // The stored object is kept, not replaced, so callers already holding it see the new
            // collection.
            if (existingState != null)
            {
                existingState.Update(state);
            }
            else
            {
                _states.Add(state);
            }
        }

        public State Get(int id)
        {
            return _states.FirstOrDefault(i => i.Id == id);
        }
    }
}
