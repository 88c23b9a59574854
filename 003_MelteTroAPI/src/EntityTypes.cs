/*
 * Enumerates the kinds of intranet entity; the contract takes a list of them in GetChildren.
 * Values come in blocks of ten per application: the value ending in zero is that application's
 * root, and the values after it are the item kinds within it. Subsite stands alone at 0.
 */
using System.Web;
using System.Resources;
using System.ServiceModel;

namespace MelteTro.API
{
	public enum EntityTypes : int
	{
		Subsite = 0,

		AcronymManagerApplicationRoot = 10,
		AcronymManagerAcronym = 11,

		AdManagerApplicationRoot = 20,
		AdManagerLocation = 21,
		AdManagerCategory = 22,
		AdManagerAd = 23,

		BrandManagerApplicationRoot = 30,
		BrandManagerFolder = 31,
		BrandManagerLibrary = 32,
		BrandManagerLibraryItem = 33,

		CompanyCalendarApplicationRoot = 40,
		CompanyCalendarCalendar = 41,
		CompanyCalendarEvent = 42,

		DigitalAssetsLibraryApplicationRoot = 50,
		DigitalAssetsLibraryFolder = 51,
		DigitalAssetsLibraryItem = 52,
		DigitalAssetsLibraryFile = 53,

		DocumentManagerApplicationRoot = 60,
		DocumentManagerFolder = 61,
		DocumentManagerDocument = 62,
		DocumentManagerFile = 63,

		EmployeeTrainingApplicationRoot = 70,
		EmployeeTrainingFolder = 71,
		EmployeeTrainingCourse = 72,
		EmployeeTrainingCourseDocument = 73,

		/// <summary>
		/// eNewsLetter uses only 80 and 81, leaving 82 to 89 of its block unused.
		/// </summary>
		eNewsLetterApplicationRoot = 80,
		eNewsLetterHtmlNewsletter = 81,
		FAQApplicationRoot = 90,
		FAQInstance = 91,
		FAQGroup = 92,
		FAQQuestionAndAnswers = 93,

		FormsManagerApplicationRoot = 100,
		FormsManagerRegion = 101,
		FormsManagerFolder = 102,
		FormsManagerForm = 103,
		FormsManagerScenarioGroup = 104,
		FormsManagerScenario = 105,
		FormsManagerProcess = 106,

		ForumApplicationRoot = 110,
		ForumCategory = 111,
		ForumSubCategory = 112,
		ForumTopic = 113,
		ForumPost = 114,

		MeetingRoomBookingApplicationRoot = 120,
		MeetingRoomBookingRoom = 121,
		MeetingRoomBookingRoomBooking = 122,

		NewsApplicationRoot = 130,
		NewsCategory = 131,
		/// <summary>
		/// For example, NewsArticle is 132, which lies in block 130 with NewsApplicationRoot as its
		/// root.
		/// </summary>
		NewsArticle = 132,

		ProcessToolApplicationRoot = 140,
		ProcessToolFolder = 141,
		ProcessToolProcess = 142,

		QuickLinksApplicationRoot = 150,
		QuickLinksCategory = 151,
		QuickLinksGroup = 152,
		QuickLinksItem = 153,

		StaffOffersApplicationRoot = 160,
		StaffOffersCategory = 161,
		StaffOffersPost = 162,

		iDCMSApplicationRoot = 170,
		iDCMSCategory = 171,
		iDCMSTemplate = 172,
		iDCMSPage = 173,
        
		/// <summary>
		/// OnlineForms occupies the highest block used, starting at 180.
		/// </summary>
		OnlineFormsApplicationRoot = 180,
		OnlineFormsFolder = 181,
		OnlineFormsForm = 182,

	}
}
