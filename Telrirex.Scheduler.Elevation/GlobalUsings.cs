global using ErrorHandler = TalbeTia.ErrorHandler;
