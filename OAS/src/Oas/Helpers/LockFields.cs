/*
 * Three lock levels; None is zero and so is the default value.
 */
namespace Oas.Helpers
{
  public enum LockFields
  {
    None,
    Filled,
    All
  }
}
