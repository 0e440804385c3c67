using System;

namespace RENNOTIX.Apps.Editor.View.Repository.ViewModel
{
    /// <summary>
    /// One repository ID read from an entity, with whether the repository holds a record for it.
    /// </summary>
    public sealed class RepositoryIdViewModel
    {
        public RepositoryIdViewModel(Guid id, bool isOnTheRepository)
        {
            Id = id;
            IsOnTheRepository = isOnTheRepository;
        }

        public Guid Id { get; }
        public bool IsOnTheRepository { get; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
