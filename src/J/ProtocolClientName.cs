// The files call the game server client both as J.ProtocolClient and, without importing J, as
// ProtocolClient: one class under both names.
global using ProtocolClient = J.ProtocolClient;
