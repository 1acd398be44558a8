/*
 * Contract for clearing a log and recording located effect warnings.
 */
namespace Effect_Architect
{
    interface IEffectLogger
    {
        void ClearLog();
        void LogWarning(string fileName, string lineAndColumn, string message, string site);
    }
}
