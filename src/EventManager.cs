/*
 * Static publish/subscribe hub keyed by event type. Each type has a set of handlers taking the
 * event and a set of parameterless handlers; Send runs all of the first set, then all of the
 * second, and Detach drops a type's set once it empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class EventManager
{
    /// <summary>
    /// Values are HashSet&lt;Action&lt;T&gt;&gt; stored as object and cast back in GetHandlers.
    /// </summary>
    private static readonly Dictionary<Type, object> HandlersMap = new Dictionary<Type, object>();
    private static readonly Dictionary<Type, object> SimpleHandlersMap = new Dictionary<Type, object>();

    public static void Send<T>(T evt) where T : IEvent
    {
        if (evt == null)
        {
            throw new ArgumentNullException(nameof(evt));
        }

        // Copying to a list lets handlers attach or detach during dispatch without altering the
        // set being iterated. Lookup uses the compile-time T, so a ShipUpgradeEvent sent through a
        // PurchaseEvent variable reaches only PurchaseEvent handlers. A throwing handler stops the
        // rest.
        var handlers = GetHandlers<T>().ToList();

        for (var i = 0; i < handlers.Count; i++)
        {
            handlers[i].Invoke(evt);
        }

        var simpleHandlers = GetSimpleHandlers<T>().ToList();
        
        for (var i = 0; i < simpleHandlers.Count; i++)
        {
            simpleHandlers[i].Invoke();
        }
    }

    public static void Attach<T>(Action<T> handler) where T : IEvent
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        // A set ignores a delegate equal to one already attached, so attaching twice registers it
        // once.
        GetHandlers<T>().Add(handler);
    }
    
    public static void Attach<T>(Action handler) where T : IEvent
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        GetSimpleHandlers<T>().Add(handler);
    }

    public static void Detach<T>(Action<T> handler) where T : IEvent
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        var handlers = GetHandlers<T>();
        handlers.Remove(handler);

        if (handlers.Count == 0)
        {
            HandlersMap.Remove(typeof(T));
        }
    }
    
    public static void Detach<T>(Action handler) where T : IEvent
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        var handlers = GetSimpleHandlers<T>();
        handlers.Remove(handler);

        if (handlers.Count == 0)
        {
            SimpleHandlersMap.Remove(typeof(T));
        }
    }

    /// <summary>
    /// Creates and stores an empty set on first use; Send for a type with no handlers therefore
    /// leaves an empty entry until Detach or Clear.
    /// </summary>
    private static HashSet<Action<T>> GetHandlers<T>()
    {
        HashSet<Action<T>> handlers;

        if (HandlersMap.TryGetValue(typeof(T), out var set) && set != null)
        {
            handlers = (HashSet<Action<T>>) set;
        }
        else
        {
            handlers = new HashSet<Action<T>>();
            HandlersMap[typeof(T)] = handlers;
        }

        return handlers;
    }
    
    private static HashSet<Action> GetSimpleHandlers<T>()
    {
        HashSet<Action> handlers;

        if (SimpleHandlersMap.TryGetValue(typeof(T), out var set) && set != null)
        {
            handlers = (HashSet<Action>) set;
        }
        else
        {
            handlers = new HashSet<Action>();
            SimpleHandlersMap[typeof(T)] = handlers;
        }

        return handlers;
    }

    public static void Clear()
    {
        HandlersMap.Clear();
        SimpleHandlersMap.Clear();
    }
}
