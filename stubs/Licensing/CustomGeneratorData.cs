// Stand-in for the licence library's CustomGeneratorData (not the real product), written from its only
// mention, 018 ICustomGenerator (generator side, no caller in the program): the type only.
namespace Umbraco.Licensing
{
    public class CustomGeneratorData
    {
    }
}
