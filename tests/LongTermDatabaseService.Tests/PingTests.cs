/*
 * Checks that the ping route answers the service name to anyone, while ping-with-auth rejects
 * missing or wrong Basic credentials with 401 and accepts only the root password the fixture set,
 * answering the same name.
 */
using System.Net;

namespace LongTermDatabaseService.Tests;

[Collection("Service")]
public class PingTests
{
    private readonly ServiceFixture _service;

    public PingTests(ServiceFixture service)
    {
        _service = service;
    }

    [Fact]
    public async Task PingAnswersServiceNameAndPingWithAuthAcceptsOnlyTheRootPassword()
    {
        // A null password makes a client that sends no Authorization header.
        using var anonymous = _service.CreateClient(null);
        Assert.Equal("LongTermDatabase", await anonymous.GetStringAsync("/api/v1/ping"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/v1/ping-with-auth")).StatusCode);

        using var wrong = _service.CreateClient("wrong-password");
        Assert.Equal(HttpStatusCode.Unauthorized, (await wrong.GetAsync("/api/v1/ping-with-auth")).StatusCode);

        using var root = _service.CreateClient();
        var response = await root.GetAsync("/api/v1/ping-with-auth");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("LongTermDatabase", await response.Content.ReadAsStringAsync());
    }
}
