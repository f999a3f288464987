// PENDING: placeholders until the injector's wrappers are merged (ESWrapper: issue 15; SQLWrapper: issue 18).
using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using injector.sharedwrapper;

namespace injector
{
    public static class InjectorFactory
    {
        public static iInjector CreateInjector(List<InitParam> initParams, int injectionType)
        {
            throw new NotSupportedException("No injector of type " + injectionType);
        }
    }
}

namespace injector.sqlwrapper
{
    public class SQLWrapper
    {
    }
}
