/*
 * Plain holder for a total count and a page count.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class PagesForIntegration
    {
        public int Total { get; set; }

        public int Pages { get; set; }
    }
}
