/*
 * Signals an invalid watchlist evaluator type, naming the rejected value in its message.
 */
using System;
using XSightService.WatchList;

namespace XSightService.Exceptions;

public class WatchlistEvaluatorNotFoundException : Exception
{
    public WatchlistEvaluatorNotFoundException(WatchlistEvaluatorType watchlistType)
    : base($"ERROR: Invalid WatchlistEvaluatorType: {watchlistType}") {} 
}
