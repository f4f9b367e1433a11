// The user-facing strings of src/tordaVel/Resx/Resources.resx, reached as Strings everywhere.
global using Strings = tordaVel.Resx.Resources;
