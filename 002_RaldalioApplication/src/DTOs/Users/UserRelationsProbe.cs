namespace Raldalio.Application.DTOs.Users;
