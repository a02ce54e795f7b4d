/*
 * Extension wrappers over IEngine.GetEntity, in untyped and generic typed forms. Each passes the
 * engine to ArgumentNullHelper before doing the lookup, then returns the lookup's result as a
 * nullable entity.
 */
using System;
using Ixdalin.Dralevo.Common.Exceptions;
using Genetec.Sdk;
using Genetec.Sdk.Entities;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;

public static class IEngineExtensions
{
    public static Entity? GetEntityOrNull(this IEngine engine, Guid entityId)
    {
        ArgumentNullHelper.ThrowIfNull(engine, nameof(engine));

        return engine.GetEntity(entityId);
    }

    public static TEntity? GetEntityOrNull<TEntity>(this IEngine engine, Guid entityId)
        where TEntity : Entity
    {
        ArgumentNullHelper.ThrowIfNull(engine, nameof(engine));

        return engine.GetEntity<TEntity>(entityId);
    }
}
