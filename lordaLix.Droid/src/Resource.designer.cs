#pragma warning disable 1591

namespace lordaLix.Droid {
	
	
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7F070000
			public const int calendar = 2131165184;
			
			// aapt resource value: 0x7F070001
			public const int Camera_images = 2131165185;
			
			// aapt resource value: 0x7F070002
			public const int down_arrow_black = 2131165186;
			
			// aapt resource value: 0x7F070003
			public const int down_arrow_white = 2131165187;
			
			// aapt resource value: 0x7F070004
			public const int ic_launcher = 2131165188;
			
			// aapt resource value: 0x7F070005
			public const int unify_white = 2131165189;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7F080000
			public const int appView = 2131230720;
			
			// aapt resource value: 0x7F080001
			public const int btnretry = 2131230721;
			
			// aapt resource value: 0x7F080002
			public const int btnusephoto = 2131230722;
			
			// aapt resource value: 0x7F080003
			public const int Buttonlayout = 2131230723;
			
			// aapt resource value: 0x7F080004
			public const int camera_preview = 2131230724;
			
			// aapt resource value: 0x7F080005
			public const int Capture = 2131230725;
			
			// aapt resource value: 0x7F080006
			public const int clearAllAction = 2131230726;
			
			// aapt resource value: 0x7F080007
			public const int clearButton = 2131230727;
			
			// aapt resource value: 0x7F080008
			public const int closeAction = 2131230728;
			
			// aapt resource value: 0x7F080009
			public const int customPicker = 2131230729;
			
			// aapt resource value: 0x7F08000A
			public const int datePicker = 2131230730;
			
			// aapt resource value: 0x7F08000B
			public const int doneButton = 2131230731;
			
			// aapt resource value: 0x7F08000C
			public const int drawingLayout = 2131230732;
			
			// aapt resource value: 0x7F08000D
			public const int editText = 2131230733;
			
			// aapt resource value: 0x7F08000E
			public const int mailAction = 2131230734;
			
			// aapt resource value: 0x7F08000F
			public const int PreviewImage = 2131230735;
			
			// aapt resource value: 0x7F080010
			public const int Previewlayout = 2131230736;
			
			// aapt resource value: 0x7F080011
			public const int redoAction = 2131230737;
			
			// aapt resource value: 0x7F080012
			public const int selectedDate = 2131230738;
			
			// aapt resource value: 0x7F080013
			public const int selectedTime = 2131230739;
			
			// aapt resource value: 0x7F080014
			public const int thumbitDrawView = 2131230740;
			
			// aapt resource value: 0x7F080015
			public const int timePicker = 2131230741;
			
			// aapt resource value: 0x7F080016
			public const int undoAction = 2131230742;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7F0B0000
			public const int Barcode = 2131427328;
			
			// aapt resource value: 0x7F0B0001
			public const int BarcodePreview = 2131427329;
			
			// aapt resource value: 0x7F0B0002
			public const int CustomDatePickerLayout = 2131427330;
			
			// aapt resource value: 0x7F0B0003
			public const int CustomDateTimePickerLayout = 2131427331;
			
			// aapt resource value: 0x7F0B0004
			public const int CustomPickerLayout = 2131427332;
			
			// aapt resource value: 0x7F0B0005
			public const int CustomTimePickerLayout = 2131427333;
			
			// aapt resource value: 0x7F0B0006
			public const int DateLayout = 2131427334;
			
			// aapt resource value: 0x7F0B0007
			public const int ThubmItLayout = 2131427335;
			
			// aapt resource value: 0x7F0B0008
			public const int XamarinWebViewLayout = 2131427336;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7F0C0000
			public const int icon = 2131492864;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7F0E0000
			public const int default_notification_channel_id = 2131623936;
			
			// aapt resource value: 0x7F0E0001
			public const int label_unify_msg_authenticate_with_your_deviceid = 2131623937;
			
			// aapt resource value: 0x7F0E0002
			public const int label_unify_msg_deviceid_cancel = 2131623938;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] ActionBar;
			public static int[] ActionBarLayout;
			public static int[] ActionMenuItemView;
			public static int[] ActionMenuView;
			public static int[] ActionMode;
			public static int[] ActivityChooserView;
			public static int[] AlertDialog;
			public static int[] AnimatedStateListDrawableCompat;
			public static int[] AnimatedStateListDrawableItem;
			public static int[] AnimatedStateListDrawableTransition;
			public static int[] AppBarLayout;
			public static int[] AppBarLayoutStates;
			public static int[] AppBarLayout_Layout;
			public static int[] AppCompatImageView;
			public static int[] AppCompatSeekBar;
			public static int[] AppCompatTextHelper;
			public static int[] AppCompatTextView;
			public static int[] AppCompatTheme;
			public static int[] Badge;
			public static int[] BottomAppBar;
			public static int[] BottomNavigationView;
			public static int[] BottomSheetBehavior_Layout;
			public static int[] ButtonBarLayout;
			public static int[] CardView;
			public static int[] Chip;
			public static int[] ChipGroup;
			public static int[] CollapsingToolbarLayout;
			public static int[] CollapsingToolbarLayout_Layout;
			public static int[] ColorStateListItem;
			public static int[] CompoundButton;
			public static int[] CoordinatorLayout;
			public static int[] CoordinatorLayout_Layout;
			public static int[] DrawerArrowToggle;
			public static int[] ExtendedFloatingActionButton;
			public static int[] ExtendedFloatingActionButton_Behavior_Layout;
			public static int[] FloatingActionButton;
			public static int[] FloatingActionButton_Behavior_Layout;
			public static int[] FlowLayout;
			public static int[] FontFamily;
			public static int[] FontFamilyFont;
			public static int[] ForegroundLinearLayout;
			public static int[] Fragment;
			public static int[] FragmentContainerView;
			public static int[] GradientColor;
			public static int[] GradientColorItem;
			public static int[] LinearLayoutCompat;
			public static int[] LinearLayoutCompat_Layout;
			public static int[] ListPopupWindow;
			public static int[] LoadingImageView;
			public static int[] MaterialAlertDialog;
			public static int[] MaterialAlertDialogTheme;
			public static int[] MaterialButton;
			public static int[] MaterialButtonToggleGroup;
			public static int[] MaterialCalendar;
			public static int[] MaterialCalendarItem;
			public static int[] MaterialCardView;
			public static int[] MaterialCheckBox;
			public static int[] MaterialRadioButton;
			public static int[] MaterialShape;
			public static int[] MaterialTextAppearance;
			public static int[] MaterialTextView;
			public static int[] MediaRouteButton;
			public static int[] MenuGroup;
			public static int[] MenuItem;
			public static int[] MenuView;
			public static int[] NavigationView;
			public static int[] PopupWindow;
			public static int[] PopupWindowBackgroundState;
			public static int[] RecycleListView;
			public static int[] RecyclerView;
			public static int[] ScrimInsetsFrameLayout;
			public static int[] ScrollingViewBehavior_Layout;
			public static int[] SearchView;
			public static int[] ShapeAppearance;
			public static int[] SignInButton;
			public static int[] Snackbar;
			public static int[] SnackbarLayout;
			public static int[] Spinner;
			public static int[] StateListDrawable;
			public static int[] StateListDrawableItem;
			public static int[] SwitchCompat;
			public static int[] SwitchMaterial;
			public static int[] TabItem;
			public static int[] TabLayout;
			public static int[] TextAppearance;
			public static int[] TextInputLayout;
			public static int[] ThemeEnforcement;
			public static int[] Toolbar;
			public static int[] View;
			public static int[] ViewBackgroundHelper;
			public static int[] ViewPager2;
			public static int[] ViewStubCompat;
		}
	}
}
#pragma warning restore 1591
