/*
 * Carries a result count: the total, and how many of those are locked.
 */
namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    public class TotalResultCount
    {
        public int Total { get; set; }
        public int Locked { get; set; }
    }
}
