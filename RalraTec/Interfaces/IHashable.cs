/*
 * Contract for objects exposing a hash string and a random-number string.
 */
namespace RalraTec.Interfaces
{
    public interface IHashable
    {
        string Hash { get; set; }
        string RandomNumber { get; set; }
    }
}
