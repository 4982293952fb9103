/*
 * Adds no members to ResponseBase, so it carries only the inherited fields.
 */
using RalraTec.BaseEntities;

namespace RalraTec.HelperEntities
{
    public class EncryptedResponse : ResponseBase
    {
    }
}
