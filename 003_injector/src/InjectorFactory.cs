/*
 * Chooses the store that data is injected into from a numeric type code, handing the same init
 * parameters to whichever wrapper it builds.
 */
using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using injector.eswrapper;
using injector.sharedwrapper;
using injector.sqlwrapper;

namespace injector
{
    public static class InjectorFactory
    {
        /// <summary>
        /// The injector of the kind (0: Exchange, 1: SQL Server) with the program's settings.
        /// </summary>
        public static iInjector CreateInjector(List<InitParam> initParams, int injectionType)
        {
            switch (injectionType)
            {
                case 0:
                    return new ESWrapper(initParams);
                case 1:
                    return new SQLWrapper(initParams);
                default:
                    // Any other code throws at once instead of returning null.
                    throw new NotSupportedException("Injection type " + injectionType);
            }
        }
    }
}
