// Stand-in for the Ixtetor.Vcp framework.
namespace Ixtetor.Vcp.Data;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class ConnectionStringNameAttribute(string name) : Attribute
{
    public string Name => name;
}
