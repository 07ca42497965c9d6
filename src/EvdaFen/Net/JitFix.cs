/*
 * Holds a static Execute method whose body does nothing.
 */
namespace EvdaFen.Net
{
  using EvdaFen.Net.Protocol;
  using System.Net.Security;
  using System.Reflection.Emit;

  public static class JitFix {
    public static void Execute () {
    }
  }
}
