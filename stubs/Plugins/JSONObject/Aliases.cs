// Stand-in for the other names the JSONObject plugin is reached by: the class name JSONObject and the namespace DALTETEC.JALROTIA.
global using JSONObject = JALROTIA_JSONObject;

namespace DALTETEC.JALROTIA
{
}
