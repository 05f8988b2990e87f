/*
 * Keeps per-dispatcher rules for swallowing unhandled exceptions. A rule matches either an exact
 * exception type plus its Source string, or an exact type plus a text fragment of the exception's
 * ToString output. The first rule added for a dispatcher hooks its UnhandledExceptionFilter and
 * UnhandledException events; the filter decides whether a thrown exception matches, and the
 * UnhandledException handler marks it handled. Source rules are reference-counted so paired add
 * and remove calls can share one rule, while stack rules can only be added. All state lives in
 * static dictionaries keyed by dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace SellaNex.Helpers
{
  public static class IFWIgnoredExceptionsHelper
  {
    public static event EventHandler ExceptionIgnored;

    /// <summary>
    /// Each call for an existing type and source raises its count by one, unless addOnce is set, in
    /// which case the count stays as it is. For example, two plain adds and then one
    /// RemoveIgnoredException leave the rule active with a count of 1.
    /// </summary>
    public static void AddIgnoredException(Dispatcher refDispatcher, Type exceptionType, string source, bool addOnce = false)
    {
      // Dispatcher
      // -> List
      Dictionary<Type, Dictionary<string, int>> collTypeExceptions = null;
      // Type
      // -> Source
      Dictionary<string, int> collSourcesCatch = null;

      // The list prevents subscribing twice to the same dispatcher; dispatchers stay in it, still
      // subscribed, after their rules are removed.
      if (!m_lstListenedDispatchers.Contains(refDispatcher))
      {
        refDispatcher.UnhandledExceptionFilter += refDispatcher_UnhandledExceptionFilter;
        refDispatcher.UnhandledException += refDispatcher_UnhandledException;
        m_lstListenedDispatchers.Add(refDispatcher);
      }

      if (m_collExceptionSource.ContainsKey(refDispatcher))
      {
        // On le récupère

        collTypeExceptions = m_collExceptionSource[refDispatcher];

        // On teste si le type d'exception est déjà ignorée pour la source
        if (collTypeExceptions.ContainsKey(exceptionType))
        {
          collSourcesCatch = collTypeExceptions[exceptionType];

          // On teste si la source est déjà ignorée
          if (collSourcesCatch.ContainsKey(source))
          {
            if (!addOnce)
            {
              collSourcesCatch[source] = collSourcesCatch[source] + 1;
            }

            // On sort
            return;
          }
        }
      }
      else
      {
        // On ajoute le dispatcher à la collection
        collTypeExceptions = new Dictionary<Type, Dictionary<string, int>>();
        m_collExceptionSource.Add(refDispatcher, collTypeExceptions);
      }

      // The map is still null here when the dispatcher or the type is new; a new source under an
      // existing type reuses the map found above.
      if (collSourcesCatch == null)
      {
        collSourcesCatch = new Dictionary<string, int>();

        collTypeExceptions.Add(exceptionType, collSourcesCatch);
      }

      // On ajoute la source de l'exception à ignorer
      collSourcesCatch.Add(source, 1);
    }

    public static void AddIgnoredExceptionStack(Dispatcher refDispatcher, Type exceptionType, string stackContent)
    {
      // Dispatcher
      // -> List
      Dictionary<Type, List<string>> collTypeExceptionStack = null;
      // Type
      List<string> collStacks = null;

      if (!m_lstListenedDispatchers.Contains(refDispatcher))
      {
        refDispatcher.UnhandledExceptionFilter += refDispatcher_UnhandledExceptionFilter;
        refDispatcher.UnhandledException += refDispatcher_UnhandledException;
        m_lstListenedDispatchers.Add(refDispatcher);
      }

      if (!m_collExceptionStacks.ContainsKey(refDispatcher))
      {
        collTypeExceptionStack = new Dictionary<Type, List<string>>();

        m_collExceptionStacks[refDispatcher] = collTypeExceptionStack;
      }
      else
      {
        collTypeExceptionStack = m_collExceptionStacks[refDispatcher];
      }

      if (!collTypeExceptionStack.ContainsKey(exceptionType))
      {
        collStacks = new List<string>();

        collTypeExceptionStack[exceptionType] = collStacks;
      }
      else
      {
        collStacks = collTypeExceptionStack[exceptionType];
      }

      // Fragments are not deduplicated and are matched as plain substrings.
      collStacks.Add(stackContent);
    }

    private static Dictionary<Dispatcher, Dictionary<Type, Dictionary<string, int>>> m_collExceptionSource = new Dictionary<Dispatcher, Dictionary<Type, Dictionary<string, int>>>();
    private static Dictionary<Dispatcher, Dictionary<Type, List<string>>> m_collExceptionStacks = new Dictionary<Dispatcher, Dictionary<Type, List<string>>>();
    private static List<Dispatcher> m_lstListenedDispatchers = new List<Dispatcher>();

    public static void RemoveIgnoredException(Dispatcher refDispatcher, Type exceptionType, string source)
    {
      Dictionary<Type, Dictionary<string, int>> collTypeExceptions = null;
      Dictionary<string, int> collSourcesCatch = null;

      if (m_collExceptionSource.ContainsKey(refDispatcher))
      {
        // On le récupère
        collTypeExceptions = m_collExceptionSource[refDispatcher];

        // On teste si le type d'exception est déjà ignorée pour la source
        if (collTypeExceptions.ContainsKey(exceptionType))
        {
          collSourcesCatch = collTypeExceptions[exceptionType];

          // On teste si la source est déjà ignorée
          if (collSourcesCatch.ContainsKey(source))
          {
            collSourcesCatch[source] = collSourcesCatch[source] - 1;

            // At zero the source is removed and any emptied type and dispatcher maps are pruned,
            // so the filter stops matching it.
            if (collSourcesCatch[source] < 1)
            {
              collSourcesCatch.Remove(source);
              if (collSourcesCatch.Count == 0)
              {
                collTypeExceptions.Remove(exceptionType);
                if (collTypeExceptions.Count == 0)
                {
                  m_collExceptionSource.Remove(refDispatcher);
                }
              }
            }
          }
        }
      }
    }

    private static void refDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      // Marks as handled every exception for which the dispatcher raises this event; the filter
      // below decides whether that happens.
      e.Handled = true;
    }

    private static void refDispatcher_UnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
    {
      // Types are compared exactly, so a subclass of a registered exception type does not match.
      var exceptionType = e.Exception.GetType();

      // On teste si l'exception est comprise dans la liste des exceptions source
      if (m_collExceptionSource.ContainsKey(e.Dispatcher) &&
          m_collExceptionSource[e.Dispatcher].ContainsKey(exceptionType) &&
          m_collExceptionSource[e.Dispatcher][exceptionType].ContainsKey(e.Exception.Source))
      {
        // Source rules are checked before stack rules; the first match requests the catch, raises
        // ExceptionIgnored and stops.
        e.RequestCatch = true;
        RaiseExceptionIgnored();
        return;
      }

      // On teste si l'exception est comprise dans la liste des stack trace
      if (m_collExceptionStacks.ContainsKey(e.Dispatcher) &&
          m_collExceptionStacks[e.Dispatcher].ContainsKey(exceptionType))
      {
        List<string> collStacks = m_collExceptionStacks[e.Dispatcher][exceptionType];
        // ToString includes both the message and the stack trace, so a fragment can match text in
        // either.
        string strExceptionStackTrace = e.Exception.ToString();

        foreach (string strStack in collStacks)
        {
          if (strExceptionStackTrace.Contains(strStack))
          {
            e.RequestCatch = true;
            RaiseExceptionIgnored();
            return;
          }
        }
      }
      // An exception that matches no rule is not caught by the dispatcher and keeps propagating.
      e.RequestCatch = false;
    }

    private static void RaiseExceptionIgnored()
    {
      if (ExceptionIgnored != null)
      {
        // Raised with a null sender and null arguments, so handlers learn only that some exception
        // was ignored.
        ExceptionIgnored(null, null);
      }
    }
  }
}
