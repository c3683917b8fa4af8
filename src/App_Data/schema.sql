-- The tables of PAB.Model (EF's plural names) and the membership table UserProfile.
create table Customers (Id serial primary key, Name text);
create table UserProfile (UserId serial primary key, UserName text unique not null);
create table Users (Id int primary key references UserProfile, CustomerId int references Customers, Email text);
create table CustomerRelations (Id serial primary key, CustomerId int references Customers);
create table TransactionStatuses (Id serial primary key, Description text);
create table TransactionTypes (Id serial primary key, Description text);
create table BizAreas (Id serial primary key, Description text);
create table DisputeReasons (Id serial primary key, Description text);
create table DisputeCategories (Id serial primary key, Description text);
create table Cities (Id serial primary key);
create table Countries (Id serial primary key);
create table States (Id serial primary key);
create table Banks (Id serial primary key);
create table Transactions (
    Id serial primary key,
    TransactionStatusId int references TransactionStatuses,
    TransactionTypeId int references TransactionTypes,
    BizAreaId int references BizAreas,
    BillerId int references Customers,
    PayorId int references Customers,
    UserId int references Users);
create table TransactionRelatedNumbers (Id serial primary key, TransactionId int references Transactions);
create table TransactionDisputeDetails (
    Id serial primary key,
    TransactionId int references Transactions,
    DisputeReasonId int references DisputeReasons,
    DisputeCategoryId int references DisputeCategories);
create table TransactionComments (Id serial primary key, TransactionId int references Transactions);
create table TransactionHistories (Id serial primary key, TransactionId int references Transactions, MofidiedOn timestamp not null);
create table TransactionAttachments (
    Id serial primary key,
    TransactionId int references Transactions,
    AttachmentType int not null,
    Description text,
    FileName text,
    FilePath text,
    FileExtension text,
    Active boolean not null,
    ViewableByOtherParty boolean not null);
create table PABTasks (Id serial primary key, TransactionId int references Transactions);

insert into TransactionStatuses (Description) values ('Pending'), ('Approved'), ('Disputed'), ('Verified');
