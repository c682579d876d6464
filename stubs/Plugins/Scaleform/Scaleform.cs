// Stand-in for the Scaleform UI plugin: the game only imports its namespace and calls none of it.
namespace Scaleform
{
}
