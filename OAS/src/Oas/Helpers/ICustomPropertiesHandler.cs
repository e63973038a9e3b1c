/*
 * Internal contract with one method that takes a file name and a string-to-string property map.
 */
using System.Collections.Generic;

namespace Oas.Helpers
{
  internal interface ICustomPropertiesHandler
  {
    void InsertOrUpdate(string fileName, Dictionary<string, string> properties);
  }
}
