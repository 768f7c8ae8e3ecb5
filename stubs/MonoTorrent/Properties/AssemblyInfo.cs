// Stand-in for the private MonoTorrent fork: assembly attributes. The product's library overrides the
// connection classes' internal members (RelayConnection, MultiplexedConnection), as it did with the fork.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZalreTix.Common")]
