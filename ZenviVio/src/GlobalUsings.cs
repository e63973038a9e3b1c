// Names that several framework parts declare, pointed at one copy for the whole assembly.
global using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
global using WelralinException = Welralin.Fnd.Base.WelralinException;
global using ApplicationAPI = JaltaRix.ApplicationAPI;
