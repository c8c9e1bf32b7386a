/*
 * Named constraint, used for primary and unique keys, listing the columns it covers.
 */
namespace VelraTix.Sql
{
    public interface IConstraint
    {
        string Name { get; }

        string[] Columns { get; }
    }
}
