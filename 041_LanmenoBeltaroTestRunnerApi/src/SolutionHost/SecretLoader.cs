/*
 * Implements ISecretLoader by passing each secret name straight to SecretPersistence and returning
 * its result, which may be null.
 */
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

internal sealed class SecretLoader : ISecretLoader
{
  private SecretPersistence secretPersistence;

  public SecretLoader(SecretPersistence secretPersistence) => this.secretPersistence = secretPersistence;

  public string? Load(string name) => secretPersistence.Load(name);
}
