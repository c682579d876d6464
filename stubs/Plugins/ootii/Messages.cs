// Stand-in for ootii's message dispatcher (com.ootii.Messages): the game only imports its namespace and sends no message through it.
namespace com.ootii.Messages
{
}
