// Stand-in for the Ixtetor.Vcp framework.
namespace Ixtetor.Vcp;

public static class Check
{
    public static T NotNull<T>(T? value, string parameterName) => value ?? throw new ArgumentNullException(parameterName);
}
