/*
 * Looks up solution documents for an issue signature query string.
 */
namespace VellaTia.Builders
{
    public interface ISolutionFindingService
    {
        SolutionDocument[] GetDocuments(string issueSignature);
    }
}
