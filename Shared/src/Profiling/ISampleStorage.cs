/*
 * Write-only sample sink; the in modifier makes T contravariant.
 */
namespace Shared.Profiling
{
    public interface ISampleStorage<in T>
    {
        void Add(T sample);
    }
}
