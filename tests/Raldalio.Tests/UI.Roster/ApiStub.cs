using System.Reflection;
using Raldalio.Client;

namespace Raldalio.Tests.UI.Roster;

/// <summary>An IRaldalioApiClient whose calls all go to one handler (method name, arguments).</summary>
public class ApiStub : DispatchProxy
{
    private Func<string, object?[]?, object?> _answer = (_, _) => null;

    public static IRaldalioApiClient With(Func<string, object?[]?, object?> answer)
    {
        var api = Create<IRaldalioApiClient, ApiStub>();
        ((ApiStub)(object)api)._answer = answer;
        return api;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => _answer(method!.Name, args);
}
