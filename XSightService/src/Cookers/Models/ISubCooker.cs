/*
 * Covariant contract for a sub-cooker that returns its aggregate as type T.
 */
#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

public interface ISubCooker<out T> {
    T GetAggregate();
}
