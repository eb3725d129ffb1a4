// Stand-in for the users service's client: it answers from the users of PlatformData.xml.
namespace NextWay.Services.Community.Contracts.Users
{
    using Fenlalio.CommonLibrary.Common;
    using Fenlalio.CommonLibrary.SOA;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class UserItem
    {
        public long UserId { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
    }

    public class ItemList<T>
    {
        public List<T> Items { get; set; }
    }

    public class ResponseMessage<T>
    {
        public T QueryResult { get; set; }
    }

    public class GetUserByUserCodeRequestMessage
    {
        public GetUserByUserCodeRequestMessage(IRequestCaller caller)
        {
        }

        public string UserCode { get; set; }
    }

    public class GetUserAccessByUserAccesCodeRequestMessage
    {
        public GetUserAccessByUserAccesCodeRequestMessage(IRequestCaller caller)
        {
        }

        public string UserAccessCode { get; set; }
    }

    public class UsersServiceClient : IDisposable
    {
        private static List<UserItem> UsersWithCode(string code) => PlatformData.Root.Elements("User")
            .Where(e => (string)e.Attribute("Code") == code)
            .Select(e => new UserItem { UserId = (long)e.Attribute("Id"), DisplayName = (string)e.Attribute("DisplayName"), UserName = (string)e.Attribute("UserName") })
            .ToList();

        public ResponseMessage<UserItem> GetUserByUserCode(GetUserByUserCodeRequestMessage message) =>
            new ResponseMessage<UserItem> { QueryResult = UsersWithCode(message.UserCode).FirstOrDefault() };

        public ResponseMessage<ItemList<UserItem>> GetUserAccessByUserAccesCode(GetUserAccessByUserAccesCodeRequestMessage message) =>
            new ResponseMessage<ItemList<UserItem>> { QueryResult = new ItemList<UserItem> { Items = UsersWithCode(message.UserAccessCode) } };

        public void Dispose()
        {
        }
    }
}
