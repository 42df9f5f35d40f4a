/*
 * Method attribute, usable several times on one method, holding a main name string.
 */
using System;
namespace FISCA
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public class DependencyAttribute : Attribute
  {
    public DependencyAttribute(string mainName)
    {
      MainName = mainName;
    }

    public string MainName { get; private set; }
  }
}
