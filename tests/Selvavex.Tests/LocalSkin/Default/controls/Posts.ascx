<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<IPageableList<Post>>" %>
<p class="skin-posts"><%: Model.TotalItemCount %> posts, listed by the skin's own control</p>
