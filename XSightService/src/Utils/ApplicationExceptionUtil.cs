/*
 * Replaces the stored list of application exceptions with a new one and records which packages
 * were added or removed. The incoming list is mapped to raw rows and compared with the rows
 * already in the database. Any package id found in only one of the two lists is written as a
 * change row, and then the stored table is cleared and refilled. Changes are recorded only when
 * earlier rows exist, so the first list ever saved produces none.
 */
using DataStore;
using DataStore.CookerRaws;
using XSightService.Messengers.Messages;
using XSightService.Messengers.models;

namespace XSightService.Utils;

public static class ApplicationExceptionUtil
{
    /// <summary>
    /// A null list leaves both tables untouched. An empty list still clears the stored exceptions
    /// and records every previous one as a change.
    /// </summary>
    public static void UpdateApplicationException(IList<AppException> appExceptions)
    {
        if (appExceptions == null)
        {
            return;
        }

        List<AppExceptionRaw> newApplicationExceptions = GetAppExceptionsList(appExceptions);

        // Add application exception change to database if there're any changes
        IList<AppExceptionRaw> previousExceptions = GetAppExceptionRaws();

        if (previousExceptions.Any())
        {
            AddAppExceptionChange(newApplicationExceptions, previousExceptions);
        }

        // Update the latest application exceptions in database
        using XSightDbContext db = new();
        // Clearing first means that no row survives for a package absent from the new list. Each
        // step opens its own context.
        db.AppExceptionRaws.DeleteAll();
        db.AppExceptionRaws.InsertOrReplace(newApplicationExceptions);
    }

    private static List<AppExceptionRaw> GetAppExceptionsList(IList<AppException> appExceptions)
    {
        // The send flag is stored as 1 for true and 0 for false.
        return appExceptions.Select(appException =>
                new AppExceptionRaw(appException.packageId, appException.send ? 1 : 0))
            .ToList();
    }

    private static IList<AppExceptionRaw> GetAppExceptionRaws()
    {
        using XSightDbContext db = new();
        return db.AppExceptionRaws.GetAll().ToList();
    }

    private static void AddAppExceptionChange(List<AppExceptionRaw> newAppExceptions,
        IEnumerable<AppExceptionRaw> oldAppExceptions)
    {
        // get only the difference list of exception
        IEnumerable<AppExceptionRaw> diffExceptionList = GetDifferenceListOfException(newAppExceptions, oldAppExceptions);

        List<AppExceptionChangeRaw> appExceptionChanges = diffExceptionList.Select(appException =>
            new AppExceptionChangeRaw(appException.packageId, appException.send)).ToList();

        using XSightDbContext db = new();
        db.AppExceptionChangeRaws.InsertOrReplace(appExceptionChanges);
    }

    /// <summary>
    /// Works as a symmetric difference on packageId. For example, new {A, B} and old {B, C}
    /// concatenate to A, B, B, C; groups A and C have one member, so A (with its new send value)
    /// and C (with its old send value) are returned. A package whose send value alone changed is in
    /// both lists and is not reported.
    /// </summary>
    private static IEnumerable<AppExceptionRaw> GetDifferenceListOfException(
        IEnumerable<AppExceptionRaw> newAppExceptions, IEnumerable<AppExceptionRaw> oldAppExceptions)
    {
        List<AppExceptionRaw> diffExceptionList = new();

        List<AppExceptionRaw> linkedExceptions = newAppExceptions.Concat(oldAppExceptions).ToList();

        // app exceptions that appear in both lists will return count 2, otherwise would return 1
        List<IGrouping<string, AppExceptionRaw>> exceptionGroup =
            linkedExceptions.GroupBy(g => g.packageId).Where(x => x.Count() == 1).ToList();

        // retrieve only the app exceptions that count equal 1
        if (exceptionGroup.Count > 0)
        {
            diffExceptionList.AddRange(exceptionGroup.Select(diffException => diffException.First()));
        }

        return diffExceptionList;
    }
}
