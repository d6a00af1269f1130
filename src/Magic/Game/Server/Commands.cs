// The server command namespaces that StateGetCountry and StateGetPlayersByFbId import; the
// commands themselves live in Game2.
namespace Magic.Game.Server.Commands
{
}

namespace Magic.Game.Server.Commands.Responses
{
}
