using  System;
using  System.Web;
using  System.DirectoryServices;
using  System.Management.Automation;
using  System.Management.Automation.Runspaces;
using INJ = injector.eswrapper;
using AsyncClient;


namespace  injector.eswrapper { 

/// <summary>
/// Exception that merely designates that the problem is on the EsW side of
/// things.  This should never be thrown -- only the derivatives of this.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswException : System.Exception
{
    /// <summary>
    /// Every type in this file derives from this class, so one catch of EswException handles them
    /// all; put it after any more specific catch.
    /// </summary>
    public EswException() : base() {}
    public EswException(string message) : base(message) {}
    /// <summary>
    /// Passing the cause keeps the underlying error, with its stack trace, reachable through
    /// InnerException.
    /// </summary>
    public EswException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}



/// <summary>
/// Problem finding the destination folder
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswCreateFolderException : EswException
{
    /// <summary>
    /// Not derived from EswCreateItemException, so a handler for item-creation failures does not
    /// catch folder-creation failures.
    /// </summary>
    public EswCreateFolderException() : base() {}
    public EswCreateFolderException(string message) : base(message) {}
    public EswCreateFolderException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}

/// <summary>
/// Problem creating a mail item
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswCreateItemException : EswException
{

    public EswCreateItemException() : base() {}
    public EswCreateItemException(string message) : base(message) {}
    public EswCreateItemException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}


/// <summary>
/// Destination is no good
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadDestinationException : EswCreateItemException
{
    /// <summary>
    /// Derives from EswCreateItemException, so a handler for that type also receives this one; a
    /// catch for this type must come before one for the base or it is never reached.
    /// </summary>
    public EswBadDestinationException() : base() {}
    public EswBadDestinationException(string message) : base(message) {}
    public EswBadDestinationException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// XML is no good
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadItemException : EswCreateItemException
{
    /// <summary>
    /// Shares the EswCreateItemException base with the bad-destination and mailbox-root errors, so
    /// catch order decides which handler runs.
    /// </summary>
    public EswBadItemException() : base() {}
    public EswBadItemException(string message) : base(message) {}
    public EswBadItemException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}
    

/// <summary>
/// Problem finding the appropriate mailbox in the different view type; don't know
/// whether this is going into the source or destination folders.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswMailboxMismatchException : EswException
{
    public EswMailboxMismatchException() : base() {}
    public EswMailboxMismatchException(string message) : base(message) {}
    public EswMailboxMismatchException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}

/// <summary>
/// Problem talking to the AD
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
public class EswADException : EswException
{
    public EswADException() : base() {}
    public EswADException(string message) : base(message) {}
    public EswADException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Problem finding mailbox when provided a 'dn' (DistinguishedName) for an
/// AD user.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswFindMailboxException : EswException
{
    public EswFindMailboxException() : base() {}
    public EswFindMailboxException(string message) : base(message) {}
    public EswFindMailboxException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Badly formed XML prevents processing of batch XML file
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadXMLException : EswException
{
    public EswBadXMLException() : base() {}
    public EswBadXMLException(string message) : base(message) {}
    public EswBadXMLException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// No allowed to export to the root tree of the mailbox when recoverable items
/// are part of the import.
/// 
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswExportToMailboxRootException : EswCreateItemException
{
    /// <summary>
    /// Also an EswCreateItemException, so code that handles every item-creation failure alike
    /// catches this refusal too, unless a catch for this type comes first.
    /// </summary>
    public EswExportToMailboxRootException() : base() {}
    public EswExportToMailboxRootException(string message) : base(message) {}
    public EswExportToMailboxRootException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Internal exceptions can be:
/// Inconsistent state among related object;
/// Successful Powershell cmdlet execution, but state of objects is unexpected;
/// There is no such valid path, when result with no exceptions is expected
/// </summary>
[Serializable()]
public class EswInternalException : EswException
{
    /// <summary>
    /// Derives straight from EswException, so only a catch of this type or of EswException handles
    /// it.
    /// </summary>
    public EswInternalException() : base() {}
    public EswInternalException(string message) : base(message) {}
    public EswInternalException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}

    /// <summary>
    /// Problem editing user's folder hierarchy
    ///
    /// Namespace: Exchange Storage Wrapper
    /// </summary>
    [Serializable()]
    public class EswEditFolderException : EswException
    {
        /// <summary>
        /// A sibling of EswCreateFolderException rather than a subtype; catching one does not catch
        /// the other.
        /// </summary>
        public EswEditFolderException() : base() {}
        public EswEditFolderException(string message) : base(message) {}
        public EswEditFolderException(string message, System.Exception innerException) : 
            base (message, innerException) {}
    }

}
