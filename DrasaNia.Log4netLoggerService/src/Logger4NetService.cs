using System;

namespace DrasaNia.Log4netLoggerService
{
    /// <summary>
    /// Wraps one log4net logger; debug messages are filtered here by DebugMode, on top of whatever
    /// level the configuration sets.
    /// </summary>
    public class Logger4NetService : ILoggerService
    {
        #region Fields

        private log4net.ILog logger;
        private bool _debug;

        #endregion

        #region Constructors

        public Logger4NetService(string logPath)
        {
            // These global properties must be set before Configure so the configuration can read
            // them when it builds the log file path and name.
            log4net.GlobalContext.Properties["logPath"] = logPath;
            // The date is taken once at construction, so a long-running process keeps writing to
            // the file named for its start day.
            log4net.GlobalContext.Properties["loggedTime"] = DateTime.Now.ToString("dd-MM-yyyy");
            log4net.Config.XmlConfigurator.Configure();
            this.logger = log4net.LogManager.GetLogger("MonitoringLogger");
        }
        #endregion

        #region Methods public
        /// <summary>
        /// Passing the exception keeps its stack trace in the log; a null exception throws here.
        /// </summary>
        public void LogException(Exception exception)
        {
            this.logger.Error(exception.Message, exception);
        }
        /// <summary>
        /// Método que efetua o registro detalhado de erros de aplicações.
        /// </summary>
        /// <param name="messageException">Parâmetro tipo string</param>
        public void LogException(string messageException)
        {
            this.logger.Error(messageException);
        }
        /// <summary>
        /// Método que efetua o registro comum de arquivo de log.
        /// </summary>
        /// <param name="message">Parâmetro tipo string</param>
        public void LogInfo(string message)
        {
            this.logger.Info(message);
        }
        /// <summary>
        /// Método que efetua o registro comum de arquivo de log contendo mensagem de depuração (debug).
        /// </summary>
        /// <param name="message">Parâmetro tipo string</param>
        public void LogDebug(string message)
        {
            // DebugMode defaults to false, so debug messages are dropped until it is switched on.
            if (this._debug)
                this.logger.Debug(message);
        }
        #endregion

        #region Properties
        public bool DebugMode
        {
            get
            {
                return this._debug;
            }
            set
            {
                this._debug = value;
            }
        }
        #endregion
    }
}
