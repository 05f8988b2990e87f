/*
 * Declares a disposable, referencable service that maps a URI to another URI through
 * TryInterpreteUri.
 */
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Assets.Services
{
    public interface IIFWUriAliasesService : IIFWService, IIFWReferencable, IIFWDisposable, IDisposable
    {
        Uri TryInterpreteUri(Uri refUriToInterprete);
    }
}
