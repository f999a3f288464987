using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using injector.eswrapper;
using injector.sharedwrapper;

namespace injector
{
    public static class InjectorFactory
    {
        /// <summary>
        /// The injector of the kind (0: Exchange) with the program's settings.
        /// </summary>
        public static iInjector CreateInjector(List<InitParam> initParams, int injectionType)
        {
            switch (injectionType)
            {
                case 0:
                    return new ESWrapper(initParams);
                default:
                    throw new NotSupportedException("Injection type " + injectionType);
            }
        }
    }
}
