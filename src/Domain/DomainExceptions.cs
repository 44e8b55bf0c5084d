using System;

namespace RalnoTo.Questor.Domain
{
	/// <summary>
	/// Exception type thrown when attempting to load an invalid QUE$TOR Project
	/// </summary>
	public class InvalidProjectFileFormatException : ApplicationException
	{
        /// <summary>
        /// Holds whatever the thrower passes. OpenProject passes the file path, while
        /// CheckProjectVersion passes the project name.
        /// </summary>
        protected string _ProjectFile;

        /// <summary>
        /// The shorter constructors chain to the three-argument form. They use an empty message and
        /// no inner exception when none is given.
        /// </summary>
        public InvalidProjectFileFormatException(string ProjectFile) : this(string.Empty, null, ProjectFile) { }
        public InvalidProjectFileFormatException(string Message, string ProjectFile) : this(Message, null, ProjectFile) { }
        public InvalidProjectFileFormatException(string Message, Exception innerException, string ProjectFile) : base(Message, innerException)
        {
            _ProjectFile = ProjectFile;
        }

        public string ProjectFile
        {
            get { return _ProjectFile; }
        }
	}

	/// <summary>
	/// Exception type thrown when attempting to load a QUE$TOR Project
	/// with an unsupported major/minor version
	/// </summary>
    public class UnsupportedProjectFileFormatException : InvalidProjectFileFormatException
	{
        /// <summary>
        /// Kept only for ToString; no property exposes them.
        /// </summary>
        private int _MajorVersion;
        private int _MinorVersion;

        public UnsupportedProjectFileFormatException(string ProjectFile, int MajorVersion, int MinorVersion) : this(String.Empty, null, ProjectFile, MajorVersion, MinorVersion) { }
        public UnsupportedProjectFileFormatException(string Message, string ProjectFile, int MajorVersion, int MinorVersion) : this(Message, null, ProjectFile, MajorVersion, MinorVersion) {}
        public UnsupportedProjectFileFormatException(string Message, Exception innerException, string ProjectFile, int MajorVersion, int MinorVersion) : base(Message, innerException, ProjectFile)
        {
            _MajorVersion = MajorVersion;
            _MinorVersion = MinorVersion;
        }

        /// <summary>
        /// Returns just the version, not the message or stack trace: major 8 and minor 2 give
        /// "8.2". Anything that logs this exception through ToString shows only that text.
        /// </summary>
        public override string ToString()
        {
            return _MajorVersion.ToString() + "." + _MinorVersion.ToString();
        }
	}

	/// <summary>
	/// Exception type thrown when attempting to load an invalid QUE$TOR Database
	/// </summary>
	public class UnsupportedDatabaseFormatException : ApplicationException
	{
        /// <summary>
        /// Carries whatever label the thrower builds. The database updaters pass the database name
        /// followed by the file path in brackets.
        /// </summary>
        private string _DatabaseFile;
        private int _MajorVersion;
        private int _MinorVersion;

        public UnsupportedDatabaseFormatException(string DatabaseFile, int MajorVersion, int MinorVersion) : this(string.Empty, null, DatabaseFile, MajorVersion, MinorVersion) {}
        public UnsupportedDatabaseFormatException(string Message, string DatabaseFile, int MajorVersion, int MinorVersion) : this(Message, null, DatabaseFile, MajorVersion, MinorVersion) { }
        public UnsupportedDatabaseFormatException(string Message, Exception innerException, string DatabaseFile, int MajorVersion, int MinorVersion) : base(Message, innerException)
        {
            _DatabaseFile = DatabaseFile;
            _MajorVersion = MajorVersion;
            _MinorVersion = MinorVersion;
        }

        public string DatabaseFile
        {
            get { return _DatabaseFile; }
        }

		/// <summary>
		/// Builds three lines: message, database label, then the creating version, e.g. major 9 and
		/// minor 1 give "Database was created by QUE$TOR v9.1". The stack trace and inner exception
		/// are not included.
		/// </summary>
		public override string ToString()
		{
			return (base.Message + Environment.NewLine + _DatabaseFile + Environment.NewLine + 
                @"Database was created by QUE$TOR v" + _MajorVersion.ToString() + @"." + _MinorVersion.ToString());
		}
	}

	/// <summary>
	/// Exception type thrown when the object model of a project cannot be loaded or rebuilt
	/// </summary>
	public class DomainException : ApplicationException
	{
        /// <summary>
        /// Wraps failures while reading the object model or rebuilding components, keeping the
        /// cause as the inner exception.
        /// </summary>
        public DomainException(string Message, Exception innerException) : base(Message, innerException) { }
	}

	/// <summary>
	/// Exception type thrown when a project may not be opened, as when a licence is refused
	/// </summary>
	public class DomainOpenProjectException : ApplicationException
	{
        public DomainOpenProjectException(string Message) : base(Message) { }
	}

	/// <summary>
	/// Exception types thrown when a project cannot be saved
	/// </summary>
	public class DomainSaveProjectException : ApplicationException
	{
        public DomainSaveProjectException(string Message, Exception innerException) : base(Message, innerException) { }
	}

	/// <summary>
	/// SaveProject maps path-length, security, access and other I/O failures to these subtypes.
	/// Callers can catch the base type or one specific cause.
	/// </summary>
	public class DomainSaveProjectPathTooLongException : DomainSaveProjectException
	{
        public DomainSaveProjectPathTooLongException(string Message, Exception innerException) : base(Message, innerException) { }
	}

	public class DomainSaveProjectPermissionsException : DomainSaveProjectException
	{
        public DomainSaveProjectPermissionsException(string Message, Exception innerException) : base(Message, innerException) { }
	}

	public class DomainSaveProjectIOException : DomainSaveProjectException
	{
        public DomainSaveProjectIOException(string Message, Exception innerException) : base(Message, innerException) { }
	}
}
