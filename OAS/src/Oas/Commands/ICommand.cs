/*
 * Run takes no arguments and returns nothing, so each command holds its own inputs.
 */
namespace Oas.Commands
{
  public interface ICommand
  {
    void Run();
  }
}
