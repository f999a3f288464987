// PENDING: placeholder until the SQL Server wrapper is merged (SQLWrapper: issue 18).
using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using injector.sharedwrapper;

namespace injector.sqlwrapper
{
    public class SQLWrapper
    {
    }
}
