/*
 * Carries the physical path and name of one cache write, both fixed once constructed.
 */
namespace Telrario.AgentServices
{
    public class ApplicationNameCacheUpdatedArg
    {
        public string PhysicalPath { get; }
        public string Name { get; }

        public ApplicationNameCacheUpdatedArg(string physicalPath, string name)
        {
            PhysicalPath = physicalPath;
            Name = name;
        }
    }
}
