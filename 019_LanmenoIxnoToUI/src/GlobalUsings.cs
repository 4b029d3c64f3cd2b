// Relative namespace names the files use (Domain.X, Installation.X, Packages.X, Common.Sdk.X),
// written before the assemblies moved under Lanmeno.Beltaro.
global using Common = Lanmeno.Beltaro.Common;
global using Domain = Lanmeno.Beltaro.Domain;
global using Installation = Lanmeno.Beltaro.Installation;
global using Interfaces = Lanmeno.Beltaro.Interfaces;
global using Packages = Lanmeno.Beltaro.Packages;
