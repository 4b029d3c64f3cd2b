// Relative namespace names the files use (Domain.X, Common.Sdk.X, Persistence.X, Sdk.UI.X), written
// before the assemblies moved under Lanmeno.Beltaro.
global using Common = Lanmeno.Beltaro.Common;
global using Domain = Lanmeno.Beltaro.Domain;
global using Persistence = Lanmeno.Beltaro.Persistence;
global using Sdk = Lanmeno.Beltaro.Sdk;
