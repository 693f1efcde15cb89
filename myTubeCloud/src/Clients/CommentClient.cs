/*
 * Posts comments to the "CommentService" service and reads them back for a given message id,
 * either paged or as a count.
 */
using myTube.Cloud.Data;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace myTube.Cloud.Clients
{
	public class CommentClient : TelvimexCloudClient
	{
		public CommentClient() : base("CommentService")
		{
		}

		/// <summary>
		/// Each required field is checked for null before sending, and InvalidOperationException
		/// names the missing one. A null comment itself fails on the first property access with
		/// NullReferenceException.
		/// </summary>
		public Task<Comment> PostComment(Comment comment)
		{
			if (comment.UserID == null)
				throw new InvalidOperationException("The comment needs a UserID");
			if (comment.Content == null)
				throw new InvalidOperationException("The comment needs content");
			if (comment.MessageID == null)
				throw new InvalidOperationException("The comment needs a message ID");
			return this.Invoke<Comment>("PostComment", HttpMethod.Post, comment, null);
		}
		public Task<Comment[]> GetComments(string messageId, int howMany, int page)
		{
			// The trailing true fills the dontCache parameter positionally.
			return this.Invoke<Comment[]>("GetComments", HttpMethod.Get, new Dictionary<string, string> { { nameof(messageId), messageId }, { nameof(howMany), howMany.ToString() }, { nameof(page), page.ToString() } }, true);
		}
		public Task<int> Count(string messageId)
			=> Invoke<int>("Count", HttpMethod.Get, new Dictionary<string, string> { { nameof(messageId), messageId } }, dontCache: true);
	}
}
